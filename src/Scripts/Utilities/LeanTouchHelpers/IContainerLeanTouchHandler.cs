/*
 * A marker interface that adds nothing to ILeanTouchHandler's members.
 */
namespace BraviLor.Scripts.Utilities.LeanTouchHelpers {
    public interface IContainerLeanTouchHandler : ILeanTouchHandler {
    }
}

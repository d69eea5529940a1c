/*
 * An interface that declares no members, so any class may implement it.
 */
namespace BraviLor.Scripts.Views
{
    public interface IContainerButtonHandler
    {
    }
}

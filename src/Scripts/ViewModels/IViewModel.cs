/*
 * A marker interface with no members, usable as a common type.
 */
namespace BraviLor.Scripts.ViewModels
{
    public interface IViewModel
    {
    }
}

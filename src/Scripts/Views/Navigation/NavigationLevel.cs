/*
 * Three values; Closed comes first, so it is the zero default of a fresh value.
 */
namespace BraviLor.Scripts.Views.Navigation
{
    public enum NavigationLevel
    {
        Closed,
        Root,
        SubMenu
    }
}

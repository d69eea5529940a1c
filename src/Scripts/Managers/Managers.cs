// Named by CircularFloatingNavigation's using directive only; it holds no types.
namespace BraviLor.Scripts.Managers
{
}

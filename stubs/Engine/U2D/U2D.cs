// Stand-in for the namespace UnityEngine.U2D, which src names by `using` only. A namespace exists for the
// compiler only once it holds a type, hence this one placeholder, used by nothing.
namespace UnityEngine.U2D
{
    internal static class NamespacePlaceholder
    {
    }
}

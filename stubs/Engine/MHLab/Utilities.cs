// Stand-in for MHLab.Patch.Core.Utilities (the patcher's helpers): the scripts name the namespace in
// `using` lines only and call nothing in it, so it holds only this placeholder.
namespace MHLab.Patch.Core.Utilities
{
    internal static class Placeholder
    {
    }
}

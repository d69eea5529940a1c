/*
 * Four values; Siteplan comes first, so it is the zero default of a fresh value.
 */
namespace BraviLor.Scripts.Models.Property
{
    public enum PlotContainerTypes
    {
        Siteplan,
        Block,
        BlockFloor,
        Masterplan
    }
}

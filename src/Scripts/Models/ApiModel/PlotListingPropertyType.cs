/*
 * Fourteen named values; None comes first, so an unset field or default(PlotListingPropertyType)
 * holds None.
 */
namespace BraviLor.Scripts.Models.ApiModel
{
    public enum PlotListingPropertyType
    {
        None,
        Area,
        Description,
        Floor,
        Location,
        Name,
        Price,
        Storey,
        BaseStorey,
        PlotNumber,
        NumberOfBeds,
        PlotTypeName,
        PlotTypeDescription,
        CustomPlotField
    }
}

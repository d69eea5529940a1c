/*
 * Maps one plot listing setting from the API into the app's PlotListingSettings.
 */
using BraviLor.Scripts.Models.App;

namespace BraviLor.Scripts.Models.ApiModel
{
    public static class PlotListingSettingsExtension
    {
        /// <summary>
        /// CustomPlotFieldId is carried over as CustomFieldId, and DevelopmentId is not copied.
        /// </summary>
        public static PlotListingSettings FromApi(this PlotListingSettingsResultModel model)
        {
            return new PlotListingSettings
            {
                DisplayName = model.DisplayName,
                Percentage = model.Percentage,
                Order = model.Order,
                PropertyType = model.PropertyType,
                Id = model.Id,
                CustomFieldId = model.CustomPlotFieldId
            };
        }
    }
}

/*
 * Receives a development's settings from the API and copies them into an app-side
 * DevelopmentSettings through the FromAPI extension.
 */
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.App;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class DevelopmentSettingsResultModel
    {
        public string Currency { get; set; }
        public bool DoesAvailabilityListOpensPlotDetail { get; set; }
        public bool IsDefaultLocalAreaToggleStatusOn { get; set; }
    }

    public static class DevelopmentSettingsResultModelExtension
    {
        public static DevelopmentSettings FromAPI(this DevelopmentSettingsResultModel model)
        {
            return new DevelopmentSettings()
            {
                Currency = model.Currency,
                ShouldAvailabilityListsOpenPlotDetail = model.DoesAvailabilityListOpensPlotDetail,
                IsDefaultLocalAreaToggleStatusOn = model.IsDefaultLocalAreaToggleStatusOn

            };
        }
    }
}

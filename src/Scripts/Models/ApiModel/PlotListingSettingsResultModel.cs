/*
 * Holds one plot listing setting as the API sends it, including the development it belongs to and
 * an optional custom plot field id.
 */
using BraviLor.Scripts.Models.App;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class PlotListingSettingsResultModel
    {
        public int Id { get; set; }
        public PlotListingPropertyType PropertyType { get; set; }
        public int? CustomPlotFieldId { get; set; }
        public int Percentage { get; set; }
        public int Order { get; set; }
        public int DevelopmentId { get; set; }
        public string DisplayName { get; set; }
    }
}

/*
 * Describes one entry of a plot listing: which property it shows, an integer percentage, its sort
 * order, its label and an optional custom field id.
 */
using BraviLor.Scripts.Models.ApiModel;

namespace BraviLor.Scripts.Models.App
{
    public class PlotListingSettings
    {
        public PlotListingPropertyType PropertyType { get; set; }
        public int Percentage { get; set; }
        public int Order { get; set; }
        public string DisplayName { get; set; }
        public int Id { get; set; }
        public int? CustomFieldId { get; set; }
    }
}

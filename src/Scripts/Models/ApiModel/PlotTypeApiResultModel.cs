/*
 * Holds a plot type from the API: beds, areas as text, description, disclaimer, print PDF link,
 * assets and a list of room dimensions.
 */
using System.Collections.Generic;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class PlotTypeApiResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DevelopmentId { get; set; }
        public short NumberOfBeds { get; set; }
        /// <summary>
        /// Areas stay as strings, in metric, imperial, internal and external variants.
        /// </summary>
        public string MetricArea { get; set; }
        public string Description { get; set; }
        public string ImperialArea { get; set; }
        public string DisclaimerText { get; set; }
        public string InternalMetricArea { get; set; }
        public string ExternalMetricArea { get; set; }
        public string PrintPdfURI { get; set; }
        public List<AssetApiResultModel> Assets { get; set; }
        public List<DimensionApiResultModel> Dimensions { get; set; }
    }

    /// <summary>
    /// One room measurement with metric and imperial text. Disclaimer may be null, and OrderValue
    /// gives its position in the list.
    /// </summary>
    public class DimensionApiResultModel
    {
        public int Id { get; set; }
        public int PlotTypeId { get; set; }
        public string Name { get; set; }
        public string MetricDimensions { get; set; }
        public string ImperialDimensions { get; set; }
        public bool? Disclaimer { get; set; }
        public short OrderValue { get; set; }
    }
}

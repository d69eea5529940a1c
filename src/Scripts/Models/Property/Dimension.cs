/*
 * Describes one room dimension that shows either its metric or its imperial text.
 */
namespace BraviLor.Scripts.Models.Property
{
    public class Dimension
    {
        public string Description { get; set; }

        /// <summary>
        /// For example, metric "3.2m x 4.1m" with a disclaimer gives "3.2m x 4.1m (*)". IsMetric is
        /// true by default.
        /// </summary>
        public string SelectedDimension =>
            (IsMetric ? MetricDimensions : ImperialDimensions) + (HasDisclaimer ? " (*)" : "");

        public bool IsMetric { get; set; } = true;

        public string MetricDimensions { get; set; }

        public string ImperialDimensions { get; set; }

        public bool HasDisclaimer { get; set; }

        public int Order { get; set; }

        public bool IsTotal { get; set; }
    }
}

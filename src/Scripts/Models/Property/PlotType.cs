/*
 * Describes a plot type with its assets, areas, dimensions and print PDF, and keeps one metric or
 * imperial choice in step across all its dimensions. Setting IsMetric pushes the value to every
 * Dimension. Setting Dimensions applies the current choice to the new list, so the order of these
 * two assignments does not matter.
 */
using System.Collections.Generic;
using BraviLor.Scripts.Models.ApiModel;

namespace BraviLor.Scripts.Models.Property
{
    public class PlotType
    {
        private bool _isMetric = true;
        private bool _isInFilter = true;
        public string Name { get; set; }

        public int Id;

        public List<PlotAsset> Assets { get; set; }

        public bool IsMetric
        {
            get { return _isMetric; }
            set
                {
                _isMetric = value;
                    SetIsMetricToDimensionListElements(_isMetric);
                }
        }

        private List<Dimension> _dimensions;

        public List<Dimension> Dimensions
        {
            get { return _dimensions; }
            set
            {
                _dimensions = value;
                SetIsMetricToDimensionListElements(_isMetric);

            }
        }

        /// <summary>
        /// A null Dimensions list is treated as empty. Dimensions added to the list after it is
        /// assigned are not updated until IsMetric is set again.
        /// </summary>
        private void SetIsMetricToDimensionListElements(bool value)
        {
            foreach (Dimension dimension in Dimensions ?? new List<Dimension>())
            {
                dimension.IsMetric = value;
            }
        }

        public string ImperialArea { get; set; }
        public string MetricArea { get; set; }
        /// <summary>
        /// Follows the same flag; for example, with IsMetric false it returns ImperialArea.
        /// </summary>
        public string Area => (_isMetric ? MetricArea : ImperialArea);
        public string Description { get; set; }

        public int NumberBeds { get; set; }
        public string BedsDescription { get; set; }

        public bool HasPrintAsset { get; set; }

        public CachedAsset PrintPdfAsset { get; set; }

        public string Disclaimer { get; set; }

    }
}

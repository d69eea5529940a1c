/*
 * Describes an image or video shown for a plot, optionally with interactive regions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BraviLor.Scripts.Utilities;

namespace BraviLor.Scripts.Models.Property
{
    public class PlotAsset
    {
        private ObservableCollection<InteractiveRegion> _regions;

        public string Name { get; set; }
        public int Order { get; set; }
        public CachedAsset Asset { get; set; }
        /// <summary>
        /// Asset must not be null when this is read.
        /// </summary>
        public bool IsVideo => Asset.CachedUrl.IsMovie();
        public bool IsInteractive { get; set; }
        public List<InteractiveRegion> Regions { get; set; }

        /// <summary>
        /// The copy gets a new region list, but it shares the region objects and the CachedAsset
        /// with the original.
        /// </summary>
        public PlotAsset Clone()
        {
            return new PlotAsset()
            {
                Name = Name,
                Order = Order,
                Asset = Asset,
                IsInteractive = IsInteractive,
                Regions = Regions == null ? null : new List<InteractiveRegion>(Regions)
            };
        }
    }
}

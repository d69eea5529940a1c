/*
 * Models a container of plots that can nest through SubPlotContainers and Parent. Assigning
 * SubPlots sets each plot's Parent to this container, and the Plot location and floor lookups
 * depend on that. The extension methods list a container and all its descendants depth-first, and
 * then all the plots beneath them.
 */
using System.Collections.Generic;
using System.Linq;
using BraviLor.Scripts.Utilities;

namespace BraviLor.Scripts.Models.Property
{
    public class PlotContainer : PlotBase
    {
        private List<Plot> _subPlots;

        public List<Plot> AllSubPlots { get; set; }

        public List<PlotContainer> SubPlotContainers { get; set; }

        public List<int> SubPlotIds { get; set; }

        public List<PlotContainer> ReversedSubContainers { get; set; }

        public List<Plot> SubPlots
        {
            get => _subPlots;
            // Assigning null throws in the loop. Plots added to the list later do not get their
            // Parent set.
            set
            {
                _subPlots = value;

                foreach(var plot in _subPlots)
                {
                    plot.Parent = this;
                }
            }
        }

        /// <summary>
        /// Assigning SubPlotContainers does not set this; it must be assigned separately.
        /// </summary>
        public PlotContainer Parent { get; set; }

        public PlotContainerTypes Type { get; set; }

        public PlotAsset InteractiveAsset { get; set; }

        public PlotAsset CGIAsset { get; set; }

        public CachedAsset EmailPdf { get; set; }

        /// <summary>
        /// Throws if EmailPdf is null. Returns true only when the cached URL is non-empty.
        /// </summary>
        public bool HasPdf => !string.IsNullOrEmpty(EmailPdf.CachedUrl);

        public int FloorNumber { get; set; }
        public bool IsZoomEnabled { get; set; }
    
    }

    public static class PlotContainerExtension
    {
        /// <summary>
        /// Yields the root first, then each sub-container's tree in order; a null root yields
        /// nothing. For a root R with children A (which has child A1) and B, the order is R, A, A1,
        /// B.
        /// </summary>
        public static IEnumerable<PlotContainer> AllSubContainers(this PlotContainer root)
        {
            if(root != null)
            {
                yield return root;

                if(root.SubPlotContainers == null)
                {
                    yield break;
                }

                foreach(var i in root.SubPlotContainers.SelectMany(AllSubContainers))
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// Stops early only when both lists on the top container are null. Otherwise, every visited
        /// container's SubPlots must be non-null, or enumeration throws.
        /// </summary>
        public static IEnumerable<Plot> AllSubPlots(this PlotContainer container)
        {
            if(container != null)
            {
                if(container.SubPlotContainers == null && container.SubPlots == null)
                {
                    yield break;
                }

                foreach(var i in container.AllSubContainers())
                {
                    foreach(var j in i.SubPlots)
                    {
                        yield return j;
                    }
                }
            }
        }
    }
}

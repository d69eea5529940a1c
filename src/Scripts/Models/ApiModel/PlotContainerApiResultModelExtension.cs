/*
 * Converts a plot container API record, and every container nested inside it, into PlotContainer
 * models. Each call builds a container and attaches its interactive regions. It then recurses into
 * the child containers and sets each child's Parent, so the result is a tree linked in both
 * directions. The container type string is mapped onto PlotContainerTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Models.ApiModel
{
    public static class PlotContainerApiResultModelExtension
    {
        public static PlotContainer FromApi(this PlotContainerApiResultModel input)
        {
            var plotContainer = new PlotContainer();

            plotContainer.Id = input.Id;
            plotContainer.Name = input.Name;
            // Number is filled from Name as well, so both hold the same text.
            plotContainer.Number = input.Name;
            // PlotContainerType is dereferenced without a null check.
            plotContainer.Type = ConvertStringToPlotType(input.PlotContainerType.Name);
            plotContainer.CGIAsset = new PlotAsset { Asset = new CachedAsset { DownloadUrl = input.CgiAssetURI } };
            plotContainer.EmailPdf = new CachedAsset { DownloadUrl = input.EmailPdfUrl };
            plotContainer.IsZoomEnabled = input.IsZoomEnabled;
            plotContainer.FloorNumber = input.FloorNumber;
            // A fresh list is made, so later edits to SubPlotIds leave the API model's PlotIds
            // untouched.
            plotContainer.SubPlotIds = new List<int>(input.PlotIds);

            plotContainer.InteractiveAsset = new PlotAsset
            {
                Asset = new CachedAsset { DownloadUrl = input.InteractiveAssetURI },
                Regions = new List<InteractiveRegion>()
            };

            // Each region is appended to the Regions list created just above, in API order.
            input.InteractiveRegions
                .ConvertAll(InteractiveRegionApiToModel)
                .ToList()
                .ForEach(region => plotContainer.InteractiveAsset.Regions.Add(region));

            plotContainer.SubPlotContainers = new List<PlotContainer>();
            // Recursion follows the API nesting. Each child gets this container as Parent before
            // it is added.
            foreach (var subPlotContainer in input.PlotContainers)
            {
                var container = subPlotContainer.FromApi();
                container.Parent = plotContainer;
                plotContainer.SubPlotContainers.Add(container);
            }

            return plotContainer;
        }

        private static InteractiveRegion InteractiveRegionApiToModel(this InteractiveRegionApiResultModel input)
        {
            return new InteractiveRegion
            {
                PositionX = input.StartX,
                PositionY = input.StartY,
                Width = input.Width,
                Height = input.Height,
                IsTargetAContainer = input.IsTargetAContainer,
                TargetId = input.TargetId
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null or "block", falls
        /// back to Siteplan.
        /// </summary>
        private static PlotContainerTypes ConvertStringToPlotType(string plotType)
        {
            switch (plotType)
            {
                case "Site":
                    return PlotContainerTypes.Siteplan;
                case "Block":
                    return PlotContainerTypes.Block;
                case "Block Floor":
                    return PlotContainerTypes.BlockFloor;
                case "Master Plan":
                    return PlotContainerTypes.Masterplan;
                default:
                    return PlotContainerTypes.Siteplan;
            }
        }
    }
}

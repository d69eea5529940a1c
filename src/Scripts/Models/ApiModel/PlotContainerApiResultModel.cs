/*
 * Describe the API shape of a plot container. A container can nest child containers, which forms a
 * tree that PlotContainerApiResultModelExtension.FromApi converts recursively.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class PlotContainerApiResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string InteractiveAssetURI { get; set; }
        public string CgiAssetURI { get; set; }
        public string EmailPdfUrl { get; set; }
        public int FloorNumber { get; set; }
        public bool IsZoomEnabled { get; set; }
        /// <summary>
        /// Plot ids inside this container are copied into the model's SubPlotIds.
        /// </summary>
        public List<int> PlotIds { get; set; }
        public PlotContainerTypeApiResultModel PlotContainerType { get; set; }
        public List<InteractiveRegionApiResultModel> InteractiveRegions { get; set; }
        /// <summary>
        /// Child containers have the same shape, so the tree can be any depth the API sends.
        /// </summary>
        public List<PlotContainerApiResultModel> PlotContainers { get; set; }
    }

    public class InteractiveRegionApiResultModel
    {
        public int Id { get; set; }
        public int PlotContainerId { get; set; }
        /// <summary>
        /// Region position and size are copied unchanged into InteractiveRegion PositionX,
        /// PositionY, Width and Height.
        /// </summary>
        public double StartX { get; set; }
        public double StartY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsTargetAContainer { get; set; }
        public int TargetId { get; set; }
    }

    public class PlotContainerTypeApiResultModel
    {
        public string Name { get; set; }
    }
}

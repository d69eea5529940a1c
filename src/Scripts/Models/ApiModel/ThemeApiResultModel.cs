/*
 * Plain data classes that Newtonsoft.Json fills from a theme payload. ThemeApiResultModel is the
 * root: it holds nested color groups for the container, tablet and menu, extra settings, media
 * URLs and a list of plot statuses. Each JsonProperty attribute binds a camelCase JSON key to a
 * member, so renaming a C# member is harmless, but editing an attribute string breaks that
 * mapping. Color-like values stay as strings and are not parsed here.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class ThemeApiResultModel
    {
        /// <summary>
        /// With no JsonProperty attribute, Newtonsoft matches this by member name, and by default
        /// ignores case on read, so a key such as "id" still binds.
        /// </summary>
        public int Id { get; set; }

        [JsonProperty("container")]
        public ContainerColorsApiResultModel Container { get; set; }

        [JsonProperty("tablet")]
        public TabletColorsApiResultModel Tablet { get; set; }

        /// <summary>
        /// The member name differs from the key, so only the "menu" string in the attribute decides
        /// the binding.
        /// </summary>
        [JsonProperty("menu")]
        public MenuApiResultModel MenuAPIResultModel { get; set; }

        [JsonProperty("extra")]
        public ExtraApiResultModel ExtraApiResultModel { get; set; }

        [JsonProperty("images")]
        public ImagesApiResultModel ImagesApiResultModel { get; set; }

        /// <summary>
        /// Nothing initializes this list, so a payload without "statusList" leaves it null rather
        /// than empty; callers should check before iterating.
        /// </summary>
        [JsonProperty("statusList")]
        public List<PlotStatusApiResult> StatusList { get; set; }
    }

    public class MenuApiResultModel
    {
        [JsonProperty("primary")]
        public PrimaryApiResultModel PrimaryApiResultModel { get; set; }

        [JsonProperty("secondary")]
        public string Secondary { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("selectedText")]
        public string SelectedText { get; set; }

        [JsonProperty("stroke")]
        public StrokeApiResultModel StrokeApiResultModel { get; set; }
    }

    public class TabletColorsApiResultModel
    {
        [JsonProperty("primary")]
        public PrimaryApiResultModel PrimaryApiResultModel { get; set; }

        [JsonProperty("secondary")]
        public string Secondary { get; set; }

        [JsonProperty("topbar")]
        public string TopBar { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }

    public class ContainerColorsApiResultModel
    {
        [JsonProperty("primary")]
        public PrimaryApiResultModel PrimaryApiResultModel { get; set; }

        [JsonProperty("secondary")]
        public string Secondary { get; set; }

        [JsonProperty("toolbarPrimary")]
        public string ToolbarPrimary { get; set; }

        [JsonProperty("toolbarSecondary")]
        public string ToolbarSecondary { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("stroke")]
        public StrokeApiResultModel StrokeApiResultModel { get; set; }
    }

    public class PlotStatusApiResult
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }
    }

    public class ExtraApiResultModel
    {
        [JsonProperty("mediaBackground")] 
        public string MediaBackground { get; set; }

        [JsonProperty("interactiveRegion")] 
        public string InteractiveRegion { get; set; }
    }

    /// <summary>
    /// These are public fields, not properties, and Newtonsoft binds public fields the same way
    /// through their attributes.
    /// </summary>
    public class ImagesApiResultModel
    {
        [JsonProperty("backgroundImageUrl")]
        public string BackgroundImageUrl;

        [JsonProperty("wallBackgroundVideoUrl")]
        public string WallBackgroundVideoUrl;

        [JsonProperty("wallIdleVideoUrl")]
        public string WallIdleVideoUrl;

        [JsonProperty("tabletIdleVideoUrl")]
        public string TabletIdleVideoUrl;

        [JsonProperty("wallLogoUrl")]
        public string WallLogoUrl;

        [JsonProperty("tabletLogoUrl")]
        public string TabletLogoUrl;
    }

    public class PrimaryApiResultModel
    {
        [JsonProperty("color")]
        public string Color { get; set; }

        /// <summary>
        /// If the key is absent, this keeps the bool default of false.
        /// </summary>
        [JsonProperty("isLinked")]
        public bool IsLinked { get; set; }
    }

    public class StrokeApiResultModel
    {
        [JsonProperty("color")]
        public string Color { get; set; }
        /// <summary>
        /// Being a double, this accepts both an integer such as 2 and a fraction such as 1.5 from
        /// the JSON; a missing key leaves 0.
        /// </summary>
        [JsonProperty("width")]
        public double Width { get; set; }
    }
}

/*
 * Describes a visual theme as a tree of plain objects. Theme links the wall, tablet and menu
 * colour sets, extra colours, cached media assets and per-status colours. Only the menu logo and
 * the six ThemeAssets fields are created up front. Every other reference property starts null
 * until assigned, so readers must check it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BraviLor.Scripts.Models
{
    public class Theme
    {
        public int Id { get; set; }
        public WallModeTheme WallModeTheme { get; set; }
        public TabletModeTheme TabletTheme { get; set; }
        public MenuTheme MenuTheme { get; set; }
        public AdditionalThemeProperties AdditionalThemeProperties { get; set; }
        public ThemeAssets themeAssets { get; set; }
        /// <summary>
        /// Null until assigned. Each entry pairs a status id and name with its colour.
        /// </summary>
        public List<AvailabilityStatusTheme> AvailabilityStatusThemeList { get; set; }
    }

    public class MenuTheme
    {
        /// <summary>
        /// Created eagerly, so MenuLogo is non-null unless it is replaced through its setter.
        /// </summary>
        public CachedAsset MenuLogo { get; set; } = new CachedAsset();
        public Color Primary { get; set; }
        public Color Secondary { get; set; }
        public Color Text { get; set; }
        public Color SelectedText { get; set; }
        public Stroke Stroke { get; set; }
    }

    public class TabletModeTheme
    {
        public Color Primary { get; set; }
        public Color Secondary { get; set; }
        public Color TopBar { get; set; }
        public Color Text { get; set; }
    }

    public class WallModeTheme
    {
        public Color Primary { get; set; }
        public Color Secondary { get; set; }
        public Color ToolbarPrimary { get; set; }
        public Color ToolbarSecondary { get; set; }
        public Color Text { get; set; }
        public Stroke Stroke { get; set; }
    }

    public class AvailabilityStatusTheme
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
    }

    public class AdditionalThemeProperties
    {
        public Color MediaBackground { get; set; }
        public Color InteractiveRegion { get; set; }
    }

    public class ThemeAssets
    {
        /// <summary>
        /// These fields are readonly, so each instance keeps these six CachedAsset objects for its
        /// whole life. Callers fill in their URLs but cannot replace the objects.
        /// </summary>
        public readonly CachedAsset BackgroundImage = new CachedAsset();
        public readonly CachedAsset WallBackgroundVideo = new CachedAsset();
        public readonly CachedAsset WallIdleVideo = new CachedAsset();
        public readonly CachedAsset TabletIdleVideo = new CachedAsset();
        public readonly CachedAsset WallLogo = new CachedAsset();
        public readonly CachedAsset TabletLogo = new CachedAsset();
    }

    public class Stroke
    {
        public Color Color { get; set; }
        /// <summary>
        /// Width is a double, and no unit or range is enforced here.
        /// </summary>
        public double Width { get; set; }
    }
}

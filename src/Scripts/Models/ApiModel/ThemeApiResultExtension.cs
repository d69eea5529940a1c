/*
 * Builds the app Theme from the API theme record, section by section: wall mode, tablet, status
 * colours, media assets, menu and extra colours. Each colour string goes through
 * ConvertFromHexCode. Every nested API section is dereferenced without a null check, so each one
 * must be present.
 */
using System.Collections.Generic;
using BraviLor.Scripts.Utilities;

namespace BraviLor.Scripts.Models.ApiModel
{
    public static class ThemeApiResultExtension
    {
        public static Theme ThemeFromAPI(this ThemeApiResultModel model)
        {
            var theme = new Theme();
            theme.WallModeTheme = new WallModeTheme();
            // Primary and Stroke colours come from nested objects, while Secondary, Text and the
            // toolbar colours are plain strings on the container section.
            theme.WallModeTheme.Primary = model.Container.PrimaryApiResultModel.Color.ConvertFromHexCode();
            theme.WallModeTheme.Secondary = model.Container.Secondary.ConvertFromHexCode();
            // The stroke width is copied unchanged, and only its colour is converted.
            theme.WallModeTheme.Stroke = new Stroke
            {
                Color = model.Container.StrokeApiResultModel.Color.ConvertFromHexCode(),
                Width = model.Container.StrokeApiResultModel.Width
            };
            theme.WallModeTheme.Text = model.Container.Text.ConvertFromHexCode();
            theme.WallModeTheme.ToolbarPrimary = model.Container.ToolbarPrimary.ConvertFromHexCode();
            theme.WallModeTheme.ToolbarSecondary = model.Container.ToolbarSecondary.ConvertFromHexCode();
            
            theme.TabletTheme = new TabletModeTheme
            {
                Primary = model.Tablet.PrimaryApiResultModel.Color.ConvertFromHexCode(),
                Text = model.Tablet.Text.ConvertFromHexCode(),
                Secondary = model.Tablet.Secondary.ConvertFromHexCode(),
                TopBar = model.Tablet.TopBar.ConvertFromHexCode()
            };

            theme.AvailabilityStatusThemeList = new List<AvailabilityStatusTheme>();
            // One AvailabilityStatusTheme is made per API status, in API order, keeping each
            // status Id.
            foreach (var statusTheme in model.StatusList)
            {
                theme.AvailabilityStatusThemeList.Add(new AvailabilityStatusTheme
                {
                    Color = statusTheme.Color.ConvertFromHexCode(),
                    Name = statusTheme.Name,
                    Id = statusTheme.Id
                });
            }

            // These nested initializers set DownloadUrl on asset objects that ThemeAssets must
            // already hold. They do not create new assets, so a null member would throw.
            theme.themeAssets = new ThemeAssets
            {
                BackgroundImage = { DownloadUrl = model.ImagesApiResultModel.BackgroundImageUrl },
                TabletLogo = { DownloadUrl = model.ImagesApiResultModel.TabletLogoUrl },
                WallLogo = { DownloadUrl = model.ImagesApiResultModel.WallLogoUrl },
                TabletIdleVideo = { DownloadUrl = model.ImagesApiResultModel.TabletIdleVideoUrl },
                WallBackgroundVideo = { DownloadUrl = model.ImagesApiResultModel.WallBackgroundVideoUrl },
                WallIdleVideo = { DownloadUrl = model.ImagesApiResultModel.WallIdleVideoUrl },
            };

            theme.MenuTheme = new MenuTheme();
            theme.MenuTheme.Primary = model.MenuAPIResultModel.PrimaryApiResultModel.Color.ConvertFromHexCode();
            theme.MenuTheme.Secondary = model.MenuAPIResultModel.Secondary.ConvertFromHexCode();
            theme.MenuTheme.Stroke = new Stroke
            {
                Color = model.MenuAPIResultModel.StrokeApiResultModel.Color.ConvertFromHexCode(),
                Width = model.MenuAPIResultModel.StrokeApiResultModel.Width
            };
            theme.MenuTheme.Text = model.MenuAPIResultModel.Text.ConvertFromHexCode();
            theme.MenuTheme.SelectedText = model.MenuAPIResultModel.SelectedText.ConvertFromHexCode();
            // MenuLogo is likewise assumed to exist already, and it reuses the wall logo URL.
            theme.MenuTheme.MenuLogo.DownloadUrl = model.ImagesApiResultModel.WallLogoUrl;

            theme.AdditionalThemeProperties = new AdditionalThemeProperties
            {
                InteractiveRegion = model.ExtraApiResultModel.InteractiveRegion.ConvertFromHexCode(),
                MediaBackground = model.ExtraApiResultModel.MediaBackground.ConvertFromHexCode(),
            };
            
            return theme;
        }
    }
}

/*
 * Loads the data for the wall-mode canvas of the active development: the menu tree, the theme and
 * the galleries. It then applies the theme's wall-mode colours to the shared container text
 * styles. Nothing is fetched in the constructor, so callers await Init before reading the public
 * fields, which are plain fields and raise no change notifications.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Services;
using BraviLor.Scripts.Utilities;
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.ViewModels
{
    public class WallModeCanvasViewModel : ViewModel<WallModeCanvasViewModel>
    {
        #region Getters/Setters
            public NavigationItem RootNavigationItem;
            public Theme Theme;
            public List<Gallery> Galleries;
            #endregion
        
        #region attributes
            private readonly IGetMenuItemsService _getMenuItemsService;
            private readonly IGetThemeService _getThemeService;
            private readonly IGetGalleriesService _getGalleriesService;
            private readonly ApplicationViewModel _applicationViewModel;
        #endregion

        public WallModeCanvasViewModel(IGetMenuItemsService getMenuItemsService, IGetThemeService getThemeService, IGetGalleriesService getGalleriesService, ApplicationViewModel applicationViewModel)
        {
            _getMenuItemsService = getMenuItemsService;
            _getThemeService = getThemeService;
            _getGalleriesService = getGalleriesService;
            _applicationViewModel = applicationViewModel;
        }
        
        /// <summary>
        /// The steps run one after another. The returned menu item is turned into a folder named
        /// Root, and each direct child gets it as Parent; deeper levels are left as the service
        /// returns them. The text styles need Theme, so they are updated after it loads: header
        /// text takes the secondary colour and body text takes the text colour.
        /// </summary>
        public async UniTask Init()
        {
            RootNavigationItem = await _getMenuItemsService.Get(_applicationViewModel.ActiveDevelopmentInfo);
            RootNavigationItem.Type = NavigationItemType.Folder;
            RootNavigationItem.Name = "Root";
            foreach (var subNode in RootNavigationItem.SubNodes)
            {
                subNode.Parent = RootNavigationItem;
            }
            Theme = await _getThemeService.Get(_applicationViewModel.ActiveDevelopmentInfo);
            Galleries = await _getGalleriesService.Get(_applicationViewModel.ActiveDevelopmentInfo);
            ThemeUtility.UpdateTextColour(ThemeUtility.ContainerHeaderTextStyle, Theme.WallModeTheme.Secondary);
            ThemeUtility.UpdateTextColour(ThemeUtility.ContainerBodyTextStyle, Theme.WallModeTheme.Text);
        }
    }
}

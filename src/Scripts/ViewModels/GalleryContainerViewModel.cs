/*
 * Container view model for a gallery: to the theme loading it inherits from ContainerViewModel, it
 * adds a bindable title and a list of navigation items that starts empty. The constructor only
 * passes its arguments to the base class.
 */
using System.Collections.Generic;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Services;

namespace BraviLor.Scripts.ViewModels
{
    public class GalleryContainerViewModel : ContainerViewModel
    {
        private string _galleryTitle;
        private List<NavigationItem> _navigationItems = new List<NavigationItem>();
        
        public string GalleryTitle
        {
            get => _galleryTitle;
            set => SetProperty(ref _galleryTitle, value);
        }
        public List<NavigationItem> NavigationItems
        {
            get => _navigationItems;
            set => SetProperty(ref _navigationItems, value);
        }
        
        public GalleryContainerViewModel(ApplicationViewModel applicationViewModel, IGetThemeService getThemeService) : base(applicationViewModel, getThemeService)
        {
            
        }
    }
}

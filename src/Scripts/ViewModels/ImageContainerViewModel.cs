/*
 * Container view model that adds one bindable cached image asset to the theme handling it inherits
 * from ContainerViewModel; the constructor only passes its arguments to the base class.
 */
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Services;

namespace BraviLor.Scripts.ViewModels
{
    public class ImageContainerViewModel : ContainerViewModel
    {
        private CachedAsset _imageAsset;
        
        public CachedAsset ImageAsset
        {
            get => _imageAsset;
            set => SetProperty(ref _imageAsset, value);
        }
        
        public ImageContainerViewModel(ApplicationViewModel applicationViewModel, IGetThemeService getThemeService) : base(applicationViewModel, getThemeService)
        {
            
        }
    }
}

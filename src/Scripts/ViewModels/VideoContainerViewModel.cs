/*
 * Container view model that adds a bindable video URL and a default volume constant to the theme
 * handling it inherits from ContainerViewModel; the constructor only calls the base class.
 */
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Services;

namespace BraviLor.Scripts.ViewModels
{
    public class VideoContainerViewModel : ContainerViewModel
    {
        public const float DefaultVolume = 0.1f;
        private string _videoUrl;

        public string VideoUrl
        {
            get => _videoUrl;
            set => SetProperty(ref _videoUrl, value);
        }

        public VideoContainerViewModel(ApplicationViewModel applicationViewModel, IGetThemeService getThemeService) : base(applicationViewModel, getThemeService)
        {
        }
    }
}

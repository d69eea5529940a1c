/*
 * Base view model for on-screen containers: it holds shared timing, size and snap-angle constants
 * and a bindable Theme. The constructor starts loading that Theme for the application's active
 * development in the background. Theme stays null until the service call finishes, and then
 * SetProperty notifies bound views.
 */
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Services;
using BraviLor.Scripts.ViewModels;

namespace BraviLor.Scripts.ViewModels
{
    public class ContainerViewModel : ViewModel<ContainerViewModel>
    {
        public const float ContainerOpenTransitionDuration = 0.1f;
        public const float ContainerCloseTransitionDuration = 0.2f;
        public const float ContainerFullscreenTransitionDuration = 0.3f;
        public const float MinSize = 400f;
        public const float MaxSize = 600f;
        public const float SnapAngle = 5f;
        
        private Theme _theme;
        
        public Theme Theme
        {
            get => _theme;
            set => SetProperty(ref _theme, value);
        }
        
        public ContainerViewModel(ApplicationViewModel applicationViewModel, IGetThemeService getThemeService)
        {
            // Forget starts the load without awaiting it, so the constructor returns before the
            // theme arrives.
            GetTheme(applicationViewModel, getThemeService).Forget();
        }

        private async UniTaskVoid GetTheme(ApplicationViewModel applicationViewModel, IGetThemeService getThemeService)
        {
            Theme = await getThemeService.Get(applicationViewModel.ActiveDevelopmentInfo);
        }
    }
}

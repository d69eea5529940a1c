/*
 * Creates one shared ServiceLocator on first use. Its constructor registers the utilities, API
 * client, view models and data services with IoC. Its properties then ask IoC for the matching
 * instance on every read. Most types are registered through RegisterSingleton. The canvas and
 * container view models go through Register<T>(false) instead. Because the properties are instance
 * members, reaching any of them goes through Instance, so the registrations have always run before
 * the first Resolve made through this class.
 */
using BraviLor.Scripts.Services;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.ViewModels;

namespace BraviLor.Scripts.Core
{
    public class ServiceLocator
    {
        /// <summary>
        /// The first read builds the locator, and that runs every registration in the constructor.
        /// Later reads return the same object from _instance.
        /// </summary>
        public static ServiceLocator Instance => _instance ?? (_instance = new ServiceLocator());

        /// <summary>
        /// Each read calls IoC.Resolve again rather than caching. Whether the same object comes
        /// back depends on how the type was registered in the constructor.
        /// </summary>
        public ImageContainerViewModel ImageContainerViewModel => IoC.Resolve<ImageContainerViewModel>();
        public VideoContainerViewModel VideoContainerViewModel => IoC.Resolve<VideoContainerViewModel>();
        public GalleryContainerViewModel GalleryContainerViewModel => IoC.Resolve<GalleryContainerViewModel>();
        public AvailabilityContainerViewModel AvailabilityContainerViewModel =>
            IoC.Resolve<AvailabilityContainerViewModel>();
        public PlotDetailContainerViewModel PlotDetailContainerViewModel => IoC.Resolve<PlotDetailContainerViewModel>();
        public ApplicationViewModel ApplicationViewModel => IoC.Resolve<ApplicationViewModel>();
        public IGetGalleriesService GetGalleriesService => IoC.Resolve<IGetGalleriesService>();
        public IGetPlotsService GetPlotsService => IoC.Resolve<IGetPlotsService>();
        public IGetPlotListingSettingsService GetPlotListingSettingsService => IoC.Resolve<IGetPlotListingSettingsService>();
        public IGetThemeService GetThemeService => IoC.Resolve<IGetThemeService>();
        
        private static ServiceLocator _instance;

        /// <summary>
        /// The constructor is private, so Instance is the only way to create the locator and
        /// trigger these registrations.
        /// </summary>
        private ServiceLocator()
        {
            // These interfaces are mapped to concrete classes through RegisterSingleton.
            IoC.RegisterSingleton<IFileUtility, FileUtility>();
            IoC.RegisterSingleton<IApiClient, ApiClient>();
            IoC.RegisterSingleton<ApplicationViewModel, ApplicationViewModel>();
            IoC.RegisterSingleton<FilterViewModel, FilterViewModel>();
            // These view models are registered with Register<T>(false), not RegisterSingleton like
            // ApplicationViewModel and FilterViewModel above.
            IoC.Register<CacheCanvasViewModel>(false);
            IoC.Register<WallModeCanvasViewModel>(false);
            IoC.Register<ImageContainerViewModel>(false);
            IoC.Register<GalleryContainerViewModel>(false);
            IoC.Register<VideoContainerViewModel>(false);
            IoC.Register<AvailabilityContainerViewModel>(false);
            IoC.Register<PlotDetailContainerViewModel>(false);
            // The data services are all registered as interface-to-class singletons. Only some of
            // them are exposed as properties above.
            IoC.RegisterSingleton<IGetMenuItemsService, GetMenuItemsService>();
            IoC.RegisterSingleton<IGetPlotListingSettingsService, GetPlotListingSettingsService>();
            IoC.RegisterSingleton<IGetGalleriesService, GetGalleriesService>();
            IoC.RegisterSingleton<IGetThemeService, GetThemeService>();
            IoC.RegisterSingleton<IGetPlotsService, GetPlotsService>();
            IoC.RegisterSingleton<IGetLocalAreaService, GetLocalAreaService>();
            IoC.RegisterSingleton<IGetRootPlotContainersService, GetRootPlotContainersService>();
            IoC.RegisterSingleton<ISendEmailService, SendEmailService>();
            IoC.RegisterSingleton<IGetSitePlan3dService, GetSitePlan3dService>();
            IoC.RegisterSingleton<IGdprInfoService, GetGdprInfoService>();
            IoC.RegisterSingleton<IFavouritesService, FavouritesService>();
            IoC.RegisterSingleton<ICustomerService, CustomersService>();
            IoC.RegisterSingleton<IGetRootDevelopmentInfoService, GetStartupInformationService>();
            IoC.RegisterSingleton<IGetDevelopmentSettingsService, GetDevelopmentSettingsService>();
        }
    }
}

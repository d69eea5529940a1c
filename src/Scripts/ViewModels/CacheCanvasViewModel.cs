/*
 * Runs the startup caching step. It fetches a development's data, or the data for each
 * sub-development of a group, from a chain of services, then links plots to the containers that
 * show them. It queues every referenced asset into per-development folders under Unity's
 * persistent data path and downloads them in size-sorted batches, publishing status text and a
 * progress fraction through its properties. Init is the entry point: for each development,
 * CacheDevelopment runs CallServices, whose fixed order matters because later steps read fields
 * filled by earlier ones, and then CacheAssets, which builds _downloadQueue and hands it to the
 * retrying downloader. Most failures end as StatusMessage text plus a false result. The current
 * CancellationTokenSource is shared by the retry loop, the progress handler and Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Services;
using BraviLor.Scripts.Utilities;
using UnityEngine;

namespace BraviLor.Scripts.ViewModels
{
    /// <summary>
    /// Per-run state lives in fields rather than being passed between methods. Service results,
    /// module flags and the download queue are read by later steps, so the methods must run in the
    /// order that Init and CallServices impose.
    /// </summary>
    public class CacheCanvasViewModel : ViewModel<CacheCanvasViewModel>
    {
        /// <summary>
        /// Raised at the end of an Init that neither returned false nor threw, after caching and
        /// after the active development has been reloaded.
        /// </summary>
        public Action DownloadCompleted;

        private float _downloadProgress;
        private string _statusMessage;
        private string _statusDescription;

        /// <summary>
        /// Fraction of queued bytes downloaded, written by OnDownloadProgress and reset to 0 before
        /// each retry countdown.
        /// </summary>
        public float DownloadProgress
        {
            get { return _downloadProgress; }
            set { SetProperty(ref _downloadProgress, value); }
        }

        /// <summary>
        /// Holds the step in progress, an error from the failing service, or the retry countdown.
        /// </summary>
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }

        /// <summary>
        /// Byte totals during download, or the authentication failure text; cleared before a retry
        /// countdown.
        /// </summary>
        public string StatusDescription
        {
            get { return _statusDescription; }
            set { SetProperty(ref _statusDescription, value); }
        }

        private readonly IGetMenuItemsService _menuItemsService;
        private readonly IGetThemeService _themeService;
        private readonly IGetPlotsService _plotsService;
        private readonly IGetRootPlotContainersService _rootPlotContainerService;
        private readonly IGetLocalAreaService _localAreaService;
        private readonly IGetSitePlan3dService _sitePlan3dService;
        private readonly IGdprInfoService _gdprInfoService;
        private readonly IGetGalleriesService _galleriesService;
        private readonly IGetRootDevelopmentInfoService _rootDevelopmentInfoService;
        private readonly IGetPlotListingSettingsService _plotListingSettingsService;
        private readonly IGetDevelopmentSettingsService _developmentSettingsService;
        private readonly ApplicationViewModel _appViewModel;
        private readonly IApiClient _apiClient;

        /// <summary>
        /// Root of the on-disk cache; each development gets its own subfolder named by its Id.
        /// </summary>
        private readonly string _localFolder;

        private bool _isCancelled;
        /// <summary>
        /// Replaced at the start of every download attempt, so once downloading has started Destroy
        /// and OnDownloadProgress see the latest attempt's source; before that, the constructor's
        /// source guards the offline delay in Init.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The development now being fetched and cached; every Get and Cache method reads it, and
        /// after a group has been processed it still holds the last sub-development, which Init
        /// then reloads.
        /// </summary>
        private DevelopmentInfo _cacheInProgressDevelopment;

        /// <summary>
        /// Set by DetectModuleExistence from the menu tree; AssignPlots reads _hasSitePlan and
        /// _hasAvailability to decide whether plot linking runs at all.
        /// </summary>
        private bool _hasSitePlan;
        private bool _hasSitePlan3D;
        private bool _hasAvailability;
        private bool _hasLocalArea;

        private NavigationItem _rootNavigationItem;
        /// <summary>
        /// Starts as an empty Theme so the field is non-null until GetTheme replaces it.
        /// </summary>
        private Theme _theme = new Theme();
        /// <summary>
        /// Filled by FindNavigationItemAssets and, like _plotTypes and _downloadQueue, never
        /// cleared in this class, so entries from earlier developments of a group stay in it.
        /// </summary>
        private readonly List<CachedAsset> _navigationItemAssets = new List<CachedAsset>();

        private List<Plot> _plots = new List<Plot>();
        private readonly List<PlotType> _plotTypes = new List<PlotType>();
        private List<PlotContainer> _rootPlotContainers = new List<PlotContainer>();
        private List<PlotContainer> _plotContainers = new List<PlotContainer>();
        private List<Gallery> _galleries = new List<Gallery>();
        private List<Siteplan3D> _sitePlans3D = new List<Siteplan3D>();

        /// <summary>
        /// Every asset to fetch, appended by the Cache methods and passed whole to
        /// TryDownloadAssets.
        /// </summary>
        private readonly List<DownloadItem> _downloadQueue = new List<DownloadItem>();

        public CacheCanvasViewModel(
            IGetMenuItemsService menuItemsService,
            IGetThemeService themeService,
            IGetPlotsService plotsService,
            IGetRootPlotContainersService rootPlotContainerService,
            IGetLocalAreaService localAreaService,
            IGetSitePlan3dService sitePlan3dService,
            IGdprInfoService gdprInfoService,
            IGetGalleriesService galleriesService,
            IGetRootDevelopmentInfoService rootDevelopmentInfoService,
            IGetPlotListingSettingsService plotListingSettingsService,
            IGetDevelopmentSettingsService developmentSettingsService,
            ApplicationViewModel appViewModel,
            IApiClient apiClient)
        {
            _appViewModel = appViewModel;
            _apiClient = apiClient;

            _menuItemsService = menuItemsService;
            _themeService = themeService;
            _plotsService = plotsService;
            _rootPlotContainerService = rootPlotContainerService;
            _localAreaService = localAreaService;
            _sitePlan3dService = sitePlan3dService;
            _gdprInfoService = gdprInfoService;
            _galleriesService = galleriesService;
            _rootDevelopmentInfoService = rootDevelopmentInfoService;
            _plotListingSettingsService = plotListingSettingsService;
            _developmentSettingsService = developmentSettingsService;
            // Unity's per-user writable storage folder; all cache subfolders are built beneath it.
            _localFolder = Application.persistentDataPath;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Returns false when the startup info can't be fetched or any development fails to cache,
        /// and true otherwise; exceptions inside the try are logged and rethrown. Without internet
        /// it only sets AppSettings.IsLoadingFromCache and pauses one second with the message
        /// shown, then runs the same service calls.
        /// </summary>
        public async UniTask<bool> Init()
        {
            if (!Utils.CheckInternet())
            {
                StatusMessage = "No Internet Connection \n Trying to Load From Local Cache";

                AppSettings.IsLoadingFromCache = true;

                // Uses the constructor's token, and it sits outside the try, so a Destroy during
                // this second makes the delay throw an OperationCanceledException straight to the
                // caller.
                await UniTask.Delay(TimeSpan.FromSeconds(1), false, PlayerLoopTiming.Update, _cancellationTokenSource.Token);
            }

            try
            {
                StatusMessage = "Start Calling Services";

                var developmentStartupInfo = await GetDevelopmentStartupInfo();
                if (developmentStartupInfo == null)
                {
                    return false;
                }

                // Stays the root info even for a group, while ActiveDevelopmentInfo is switched to
                // each sub-development below.
                _appViewModel.RootDevelopmentInfo = developmentStartupInfo;

                if (developmentStartupInfo.Type == DevelopmentType.Development)
                {
                    var success = await CacheDevelopment(developmentStartupInfo);
                    if (!success)
                    {
                        return false;
                    }

                    // Fetches again through the root development service, so ActiveDevelopmentInfo
                    // ends as that service's result rather than as the object passed to
                    // CacheDevelopment.
                    await LoadDevelopment(_cacheInProgressDevelopment);
                }
                else if (developmentStartupInfo.Type == DevelopmentType.DevelopmentGroup)
                {
                    // Sub-developments are cached one after another; the first failure returns
                    // false and the rest are not attempted.
                    var subDevList = developmentStartupInfo.DevelopmentGroupInfo.SubDevelopments;
                    foreach (var development in subDevList)
                    {
                        var success = await CacheDevelopment(development);
                        if (!success)
                        {
                            return false;
                        }
                    }

                    // _cacheInProgressDevelopment now holds the last sub-development cached, so
                    // that one becomes active.
                    await LoadDevelopment(_cacheInProgressDevelopment);
                }

                // Also reached for any other development type, in which case nothing is cached but
                // the event still fires and true is returned.
                DownloadCompleted?.Invoke();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Makes the given development both the active one and the one every later step reads. It
        /// then fetches its data and downloads its assets; a false from the first stage is returned
        /// without running the second.
        /// </summary>
        private async Task<bool> CacheDevelopment(DevelopmentInfo developmentStartupInfo)
        {
            _appViewModel.ActiveDevelopmentInfo = developmentStartupInfo;
            _cacheInProgressDevelopment = developmentStartupInfo;

            var success = await CallServices();
            if (!success)
            {
                return false;
            }

            if (!await CacheAssets())
            {
                StatusMessage = "Download failed.";
                Debug.Log("CacheAssets failed!");
                return false;
            }

            return true;
        }

        private async Task LoadDevelopment(DevelopmentInfo developmentInfo)
        {
            _appViewModel.ActiveDevelopmentInfo = await _rootDevelopmentInfoService.Get(developmentInfo);
        }

        /// <summary>
        /// Builds the lookup key from the configured Id and registration key; any exception becomes
        /// a status message and a null, which Init treats as failure.
        /// </summary>
        private async Task<RootDevelopmentInfo> GetDevelopmentStartupInfo()
        {
            StatusMessage = "Getting Startup Information";
            try
            {
                var devInfo = new DevelopmentInfo
                {
                    Id = AppSettings.DevelopmentId,
                    RegistrationKey = AppSettings.DevelopmentRegistrationKey
                };

                return await _rootDevelopmentInfoService.Get(devInfo);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Getting Startup InformationService. \n " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Menu data must come before root plot containers, because AssignPlots reads the module
        /// flags it sets. Plots must also come first, because regions are matched against _plots,
        /// and the theme is later used by FillPlotStatusName. The chain stops at the first false,
        /// leaving that step's error text in StatusMessage.
        /// </summary>
        private async Task<bool> CallServices()
        {
            if (!await GetDevelopmentSettings() || _isCancelled)
            {
                return false;
            }

            if (!await GetTheme() || _isCancelled)
            {
                return false;
            }

            if (!await GetMenuData() || _isCancelled)
            {
                return false;
            }

            if (!await GetPlots() || _isCancelled)
            {
                return false;
            }

            if (!await GetRootPlotContainers() || _isCancelled)
            {
                return false;
            }

            if (!await GetGalleries() || _isCancelled)
            {
                return false;
            }

            if (!await GetPlotListingSettings() || _isCancelled)
            {
                return false;
            }

            if (!await GetLocalArea() || _isCancelled)
            {
                return false;
            }

            if (!await GetSitePlan3D() || _isCancelled)
            {
                return false;
            }

            if (!await GetGdprInfo() || _isCancelled)
            {
                return false;
            }

            return true;
        }

        private async Task<bool> GetDevelopmentSettings()
        {
            StatusMessage = "Getting Development Settings for " + _cacheInProgressDevelopment.Name;
            try
            {
                // The result isn't stored here, and the same holds for local area, plot listing
                // settings and GDPR info; this class only needs to know whether each call
                // succeeded.
                await _developmentSettingsService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Development Settings service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        private async Task<bool> GetTheme()
        {
            StatusMessage = "Getting Theme for " + _cacheInProgressDevelopment.Name;
            try
            {
                _theme = await _themeService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Theme service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        private async Task<bool> GetMenuData()
        {
            StatusMessage = "Getting Menu Data for " + _cacheInProgressDevelopment.Name;
            try
            {
                _rootNavigationItem = await _menuItemsService.Get(_cacheInProgressDevelopment);
                // Module flags must be set now, because GetRootPlotContainers runs next and
                // depends on them.
                DetectModuleExistence(_rootNavigationItem);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Menu Data service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flattens the whole menu tree with AllItems and sets each flag when any item of the
        /// matching type exists; Siteplan and Masterplan both count as a site plan.
        /// </summary>
        private void DetectModuleExistence(NavigationItem rootMenuItem)
        {
            var menuItems = rootMenuItem.AllItems().ToList();
            _hasSitePlan = menuItems.Any(item => item.Type is NavigationItemType.Siteplan or NavigationItemType.Masterplan);
            _hasSitePlan3D = menuItems.Any(item => item.Type == NavigationItemType.Siteplan3d);
            _hasAvailability = menuItems.Any(item => item.Type == NavigationItemType.Availability);
            _hasLocalArea = menuItems.Any(item => item.Type == NavigationItemType.LocalArea);
        }

        private async Task<bool> GetPlots()
        {
            StatusMessage = "Getting Plots for " + _cacheInProgressDevelopment.Name;
            try
            {
                _plots = await _plotsService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Plots service. \n " + ex.Message;
                // Unlike the other fetchers this rethrows, so a plots failure keeps its message
                // but passes up through CallServices and CacheDevelopment to Init, which logs and
                // rethrows it.
                throw;
            }

            return true;
        }

        private async Task<bool> GetGalleries()
        {
            StatusMessage = "Getting Galleries for " + _cacheInProgressDevelopment.Name;
            try
            {
                _galleries = await _galleriesService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Galleries service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        private async Task<bool> GetRootPlotContainers()
        {
            StatusMessage = "Getting Root Plot Containers for " + _cacheInProgressDevelopment.Name;
            try
            {
                _rootPlotContainers = await _rootPlotContainerService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Root Plot Containers service. \n " + ex.Message;
                return false;
            }

            // A successful fetch can still return false here if linking plots to containers
            // throws.
            return AssignPlots();
        }

        /// <summary>
        /// Succeeds without linking when neither a site plan nor an availability module exists.
        /// Otherwise any exception from linking becomes a status message and false.
        /// </summary>
        private bool AssignPlots()
        {
            if (!_hasSitePlan && !_hasAvailability)
            {
                return true;
            }

            try
            {
                AssignPlotsToInteractiveRegions();
                AssignAllPlotPropertyForAllContainers();
            }
            catch (Exception e)
            {
                StatusMessage = "There's a problem with associating plot containers with plots \n " + e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds _plotContainers as a flat list of every container under each root. For each
        /// region that targets a plot rather than a container, it finds that plot by Id, adds it to
        /// the container's SubPlots and sets the plot's Parent. Example: a region with TargetId 12
        /// links the plot whose Id is 12; if no plot has that Id, the thrown exception reaches
        /// AssignPlots.
        /// </summary>
        private void AssignPlotsToInteractiveRegions()
        {
            _plotContainers = new List<PlotContainer>();
            foreach (var plotContainer in _rootPlotContainers)
            {
                // Concat followed by ToList builds a new list for each root, appending that root's
                // containers after those already gathered.
                _plotContainers = _plotContainers.Concat(plotContainer.AllSubContainers()).ToList();
            }

            foreach (var plotContainer in _plotContainers)
            {
                // Reset first, so a container without an interactive asset ends with an empty list
                // instead of stale or null plots.
                plotContainer.SubPlots = new List<Plot>();
                if (plotContainer.InteractiveAsset == null)
                {
                    continue;
                }

                foreach (var region in plotContainer.InteractiveAsset.Regions)
                {
                    if (!region.IsTargetAContainer)
                    {
                        var plot = _plots.Find(plot => plot.Id == region.TargetId);
                        if (plot == null)
                        {
                            throw new Exception($"Can't find a plot with interactive region id {region.TargetId} in plot container named:{plotContainer.Name}");
                        }

                        plotContainer.SubPlots.Add(plot);
                        plot.Parent = plotContainer;
                    }
                }
            }
        }

        /// <summary>
        /// Must run after SubPlots are filled for every container, since it stores the AllSubPlots
        /// result as a list on each one.
        /// </summary>
        private void AssignAllPlotPropertyForAllContainers()
        {
            foreach (var plotContainer in _plotContainers)
            {
                plotContainer.AllSubPlots = plotContainer.AllSubPlots().ToList();
            }
        }

        private async Task<bool> GetLocalArea()
        {
            StatusMessage = "Getting Local Area for " + _cacheInProgressDevelopment.Name;
            try
            {
                await _localAreaService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Local Area service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        private async Task<bool> GetSitePlan3D()
        {
            StatusMessage = "Getting 3D Site Plan for " + _cacheInProgressDevelopment.Name;
            try
            {
                _sitePlans3D = await _sitePlan3dService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Site Plan 3D service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        private async Task<bool> GetPlotListingSettings()
        {
            StatusMessage = "Getting Plot Listing Settings for " + _cacheInProgressDevelopment.Name;
            try
            {
                await _plotListingSettingsService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get Plot Listing Settings service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        private async Task<bool> GetGdprInfo()
        {
            StatusMessage = "Getting GDPR Info for " + _cacheInProgressDevelopment.Name;
            try
            {
                await _gdprInfoService.Get(_cacheInProgressDevelopment);
            }
            catch (Exception ex)
            {
                StatusMessage = "There's a problem with Get GDPR Info service. \n " + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Queues the assets of every category, then allows up to 3 download attempts with a
        /// 10-second countdown after each non-authentication failure that has an attempt left. For
        /// a group, the queue also still holds earlier developments' items.
        /// </summary>
        private async Task<bool> CacheAssets()
        {
            CacheThemeAssets();
            CacheNavigationItemAssets();
            CacheGalleryAssets();
            CachePlotSpecificAssets();
            CachePlotContainerAssets();
            CacheSitePlan3DAssets();

            return await TryDownloadAssets(_downloadQueue, 3, 10);
        }

        /// <summary>
        /// The logo and background image are always queued. Tablet mode adds a tablet logo and idle
        /// video; otherwise a wall logo, background video and idle video are added.
        /// </summary>
        private void CacheThemeAssets()
        {
            var directory = $"{_localFolder}/{_cacheInProgressDevelopment.Id}/TemplateAssets";
            // Each Cache method creates its target folder before queueing, so downloads have a
            // directory to write into.
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            _downloadQueue.Add(new DownloadItem(_theme.MenuTheme.MenuLogo, directory));
            _downloadQueue.Add(new DownloadItem(_theme.themeAssets.BackgroundImage, directory));

            if (AppSettings.IsTabletModeEnabled)
            {
                _downloadQueue.Add(new DownloadItem(_theme.themeAssets.TabletLogo, directory));
                _downloadQueue.Add(new DownloadItem(_theme.themeAssets.TabletIdleVideo, directory));
            }
            else
            {
                _downloadQueue.Add(new DownloadItem(_theme.themeAssets.WallLogo, directory));
                _downloadQueue.Add(new DownloadItem(_theme.themeAssets.WallBackgroundVideo, directory));
                _downloadQueue.Add(new DownloadItem(_theme.themeAssets.WallIdleVideo, directory));
            }
        }

        private void CacheNavigationItemAssets()
        {
            // Menu and gallery assets share the MenuAssets folder.
            var directory = $"{_localFolder}/{_cacheInProgressDevelopment.Id}/MenuAssets";
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            // Appends to the shared list, then queues everything in it for this folder.
            FindNavigationItemAssets(_rootNavigationItem);
            foreach (var cachedAsset in _navigationItemAssets)
            {
                _downloadQueue.Add(new DownloadItem(cachedAsset, directory));
            }
        }

        private void CacheGalleryAssets()
        {
            var directory = $"{_localFolder}/{_cacheInProgressDevelopment.Id}/MenuAssets";
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            foreach (var gallery in _galleries)
            {
                // Galleries whose asset list is null or empty are skipped.
                if (gallery.Assets is { Count: > 0 })
                {
                    foreach (var galleryAssets in gallery.Assets)
                    {
                        _downloadQueue.Add(new DownloadItem(galleryAssets.Asset, directory));
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk over SubNodes that collects the assets of Asset-type items; the
        /// starting node itself isn't checked, and an item with a null Asset is ignored.
        /// </summary>
        private void FindNavigationItemAssets(NavigationItem node)
        {
            foreach (var subMenuItem in node.SubNodes)
            {
                if (subMenuItem.Type == NavigationItemType.Asset && subMenuItem.Asset != null)
                {
                    _navigationItemAssets.Add(subMenuItem.Asset);
                }

                if (subMenuItem.SubNodes is { Count: > 0 })
                {
                    FindNavigationItemAssets(subMenuItem);
                }
            }
        }

        /// <summary>
        /// Also fills each plot's StatusName and gathers its PlotType into _plotTypes, skipping
        /// types that Contains already finds. Type-level assets, such as the print PDF and type
        /// assets, are therefore queued once per distinct type rather than once per plot.
        /// </summary>
        private void CachePlotSpecificAssets()
        {
            var directory = $"{_localFolder}/{_cacheInProgressDevelopment.Id}/PlotAssets";
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            foreach (var plot in _plots)
            {
                FillPlotStatusName(plot);
                if (!_plotTypes.Contains(plot.Type))
                {
                    _plotTypes.Add(plot.Type);
                }

                foreach (var plotSpecificAsset in plot.PlotSpecificAssets)
                {
                    _downloadQueue.Add(new DownloadItem(plotSpecificAsset.Asset, directory));
                }

                foreach (var plotReferenceAsset in plot.PlotReferenceAssets)
                {
                    _downloadQueue.Add(new DownloadItem(plotReferenceAsset.Asset, directory));
                }
            }

            foreach (var plotType in _plotTypes)
            {
                if (plotType.HasPrintAsset)
                {
                    _downloadQueue.Add(new DownloadItem(plotType.PrintPdfAsset, directory));
                }

                foreach (var plotTypeAsset in plotType.Assets)
                {
                    _downloadQueue.Add(new DownloadItem(plotTypeAsset.Asset, directory));
                }
            }
        }

        /// <summary>
        /// Looks up the theme status whose Id equals the plot's Status; with no match StatusName
        /// becomes null. This depends on GetTheme having already filled _theme.
        /// </summary>
        private void FillPlotStatusName(Plot plot)
        {
            plot.StatusName = _theme.AvailabilityStatusThemeList.FirstOrDefault(status => status.Id == plot.Status)?.Name;
        }

        /// <summary>
        /// Gathers containers through FindAllPlotContainers. Each container then queues its PDF if
        /// it has one, its CGI asset in every case, and its interactive asset when present.
        /// </summary>
        private void CachePlotContainerAssets()
        {
            var directory = $"{_localFolder}/{_cacheInProgressDevelopment.Id}/PlotContainerAssets";
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            foreach (var plotContainer in _rootPlotContainers)
            {
                FindAllPlotContainers(plotContainer);
            }

            foreach (var plotContainer in _plotContainers)
            {
                if (plotContainer.HasPdf)
                {
                    _downloadQueue.Add(new DownloadItem(plotContainer.EmailPdf, directory));
                }

                _downloadQueue.Add(new DownloadItem(plotContainer.CGIAsset.Asset, directory));
                if (plotContainer.InteractiveAsset != null)
                {
                    _downloadQueue.Add(new DownloadItem(plotContainer.InteractiveAsset.Asset, directory));
                }
            }
        }

        /// <summary>
        /// Depth-first walk that appends the given container and its descendants to
        /// _plotContainers.
        /// </summary>
        private void FindAllPlotContainers(PlotContainer rootPlotContainer)
        {
            _plotContainers.Add(rootPlotContainer);
            foreach (var plotContainer in rootPlotContainer.SubPlotContainers)
            {
                _plotContainers.Add(plotContainer);
                if (plotContainer.SubPlotContainers is { Count: > 0 })
                {
                    FindAllPlotContainers(plotContainer);
                }
            }
        }

        private void CacheSitePlan3DAssets()
        {
            var directory = $"{_localFolder}/{_cacheInProgressDevelopment.Id}/Siteplan3D";
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            foreach (var sitePlan3D in _sitePlans3D)
            {
                _downloadQueue.Add(new DownloadItem(sitePlan3D.Asset, directory));
            }
        }

        /// <summary>
        /// Only exceptions lead to another attempt; a false result is returned at once. Example
        /// with attempts = 3: failures on attempts 0 and 1 each show a countdown before the next
        /// try, while a failure on attempt 2 breaks out and returns false.
        /// </summary>
        private async UniTask<bool> TryDownloadAssets(List<DownloadItem> downloadItems, int attempts, int intervalSeconds)
        {
            int attempt = 0;
            while (attempt < attempts)
            {
                try
                {
                    // A fresh source for each attempt, because the previous one may have been
                    // cancelled after a failure.
                    _cancellationTokenSource = new CancellationTokenSource();
                    // A false from DownloadAssets, meaning a batch reported failure, is returned
                    // directly without retrying.
                    return await DownloadAssets(downloadItems, _cancellationTokenSource.Token);
                }
                catch (AuthenticationException)
                {
                    // Re-authenticates and retries straight away without the countdown, still
                    // using up an attempt.
                    var success = await TryAuthenticate();
                    if (!success)
                    {
                        return false;
                    }

                    attempt++;
                }
                catch (Exception exception)
                {
                    // The cancel that follows stops this attempt's pending downloads. It also
                    // makes OnDownloadProgress ignore late reports from this attempt, so they
                    // can't overwrite the countdown text.
                    Debug.Log($"Exception during download: {exception}");

                    // Cancel any pending downloads
                    _cancellationTokenSource.Cancel();

                    // Wait between retries
                    if (attempts - attempt > 1)
                    {
                        // Reached only when another attempt will follow. One frame passes before
                        // the status and progress are reset.
                        await UniTask.NextFrame();

                        StatusDescription = string.Empty;
                        DownloadProgress = 0f;

                        // Counts down one second per step, showing 10, 9, and so on down to 1 when
                        // intervalSeconds is 10. This delay takes no token, so Destroy doesn't cut
                        // it short.
                        for (int seconds = 0; seconds < intervalSeconds; seconds++)
                        {
                            StatusMessage = $"Download failed. Re-attempting in {intervalSeconds - seconds} seconds...";
                            await UniTask.Delay(TimeSpan.FromSeconds(1));
                        }
                    }

                    else
                    {
                        break;
                    }

                    attempt++;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes fixed arguments to the client's Authenticate. On failure it leaves both status
        /// texts set for the user and returns false, which ends TryDownloadAssets.
        /// </summary>
        private async Task<bool> TryAuthenticate()
        {
            bool success = await _apiClient.Authenticate(3, 1f);
            if (success)
            {
                return true;
            }

            StatusMessage = "Download failed.";
            StatusDescription = "Authentication failed with the server.\nPlease check your credentials.";
            return false;
        }

        /// <summary>
        /// Sizes the filtered items, sorts them largest first and downloads them in batches of 20.
        /// For example, 45 items become batches of 20, 20 and 5.
        /// </summary>
        private async UniTask<bool> DownloadAssets(List<DownloadItem> downloadItems, CancellationToken token)
        {
            // Only the filtered list is sized and downloaded, but cached URLs are later filled
            // into the full downloadItems list.
            var filteredDownloadQueue = DownloadHelper.FilterDownloadQueue(downloadItems);

            // Fetch and sort by asset sizes
            var sortedDownloadItems = (await _apiClient.GetAssetSizes(filteredDownloadQueue, token))
                .OrderByDescending(item => item.Size);

            // Start batch downloading
            var batches = sortedDownloadItems.ChunkBy(20);
            // Batches run one after another, so each batch's downloads start only after the
            // previous batch has finished.
            for (int i = 0; i < batches.Count; i++)
            {
                // Copied because the loop variable i is shared by all iterations; without the
                // copy, later progress callbacks would read its final value.
                int batchIndex = i;
                // The reported value is ignored; the handler recomputes progress from each item's
                // own Progress.
                var batchProgress = new Progress<List<DownloadItem>>(_ => OnDownloadProgress(batches, batchIndex));
                var downloadTasks = new List<UniTask<bool>>();
                var batch = batches[i];

                foreach (var item in batch)
                {
                    var itemProgress = new Progress<DownloadItem>(_ => OnItemDownloadProgress(batchProgress, batch));
                    downloadTasks.Add(_apiClient.DownloadAsset(item, itemProgress, token));
                }

                // Downloads within a batch run concurrently. Any false ends the run with false,
                // skipping later batches and FillInCachedUrls.
                if (!(await UniTask.WhenAll(downloadTasks)).All(task => task))
                {
                    return false;
                }
            }

            DownloadHelper.FillInCachedUrls(downloadItems);
            return true;
        }

        /// <summary>
        /// Forwards every item report to its batch reporter, so progress on any item triggers a
        /// recompute for its whole batch.
        /// </summary>
        private void OnItemDownloadProgress(IProgress<List<DownloadItem>> batchProgress, List<DownloadItem> batch)
        {
            batchProgress.Report(batch);
        }

        /// <summary>
        /// Earlier batches count in full, the current batch counts as its size times the lowest
        /// Progress among its items, and later batches count as zero. Example: batch sizes of 100,
        /// 50 and 10 MB, index 1, slowest item at 0.4: 100 + 50 × 0.4 = 120 of 160, shown as 75.0%.
        /// </summary>
        private void OnDownloadProgress(List<List<DownloadItem>> batches, int index)
        {
            // Returns early once the attempt is cancelled, so stale reports don't replace the
            // retry messages.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // The slowest item sets the batch fraction, keeping the shown figure at or below the
            // bytes the batch has actually received.
            var batchProgress = batches[index].Min(item => item.Progress);

            // Batch sizes are summed again on every report rather than stored.
            var batchSizes = batches.ConvertAll(items => items.Sum(item => item.Size));
            long totalBytes = batchSizes.Sum();
            float partialProgress = batchSizes[index] * batchProgress;
            long downloadedBytes = batchSizes.GetRange(0, index).Sum() + (long)partialProgress;

            float progress = (float)downloadedBytes / totalBytes;

            StatusMessage = "Downloading Assets <alpha=#AA>" + $"{progress:P1}".MonospaceNumbers();
            StatusDescription = $"Downloaded {downloadedBytes.BytesToString().MonospaceNumbers()} of {totalBytes.BytesToString().MonospaceNumbers()}";
            DownloadProgress = progress;
        }

        /// <summary>
        /// Cancels the latest source, stopping in-flight downloads of the current attempt, or the
        /// offline delay in Init if no attempt has started yet.
        /// </summary>
        public override void Destroy()
        {
            _cancellationTokenSource.Cancel();
            base.Destroy();
        }
    }
}

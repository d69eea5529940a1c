/*
 * Runs the wall-mode canvas. It sets up the themed background and idle video, builds the
 * navigation menu after the view model has initialised, and opens a floating container window for
 * each navigation item, gallery entry or plot the user picks. Each new container gets a view model
 * from ServiceLocator, is initialised, subscribed to, and recorded in Containers. Closing a
 * container first removes its type-specific handlers in OnContainerClose. RemoveContainer then
 * closes it, removes OnClose, destroys its view model and drops it from the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using RenderHeads.Media.AVProVideo;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.App;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.Utilities.LeanTouchHelpers;
using BraviLor.Scripts.ViewModels;
using BraviLor.Scripts.Views.Navigation;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace BraviLor.Scripts.Views
{
    public class WallModeCanvasView : View<WallModeCanvasViewModel>
    {
        [SerializeField] private RawImage backgroundImage;
        [SerializeField] private MediaPlayer backgroundVideoPlayer;
        [SerializeField] private MediaPlayer idleVideoPlayer;
        
        [SerializeField] private RectTransform navigationParent;
        [SerializeField] private GameObject navigationMenuPrefab;
        [SerializeField] private RectTransform containersParent;
        [SerializeField] private GameObject imageContainerPrefab;
        [SerializeField] private GameObject galleryContainerPrefab;
        [SerializeField] private GameObject webViewContainerPrefab;
        [SerializeField] private GameObject pdfContainerPrefab;
        [SerializeField] private GameObject videoContainerPrefab;
        [SerializeField] private GameObject availabilityContainerPrefab;
        [SerializeField] private GameObject plotDetailContainerPrefab;

        protected UITouchManager TouchManager;

        /// <summary>
        /// This holds every container that is open, whatever its type. ClearContainers and
        /// RemoveContainer work from it.
        /// </summary>
        protected readonly List<ContainerView> Containers = new();
        private INavigationMenu _navigationMenu;

        protected virtual void Awake()
        {
            TouchManager = new UITouchManager();
            // Init is called without a view model. Because it is async void, Awake returns before
            // the menu exists.
            Init();
        }

        protected override async void Init(WallModeCanvasViewModel viewModel = null)
        {
            base.Init(viewModel);

            // The menu needs Theme and RootNavigationItem from the view model, so it is created
            // only after ViewModel.Init completes.
            await ViewModel.Init();
            InstantiateMenu();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TouchManager.Dispose();
        }

        public async Task LoadTheme()
        {
            ThemeAssets themeAssets = ViewModel.Theme.themeAssets;
            
            string imageUrl = themeAssets.BackgroundImage.CachedUrl;
            string videoUrl = themeAssets.WallBackgroundVideo.CachedUrl;
            string idleVideoUrl = themeAssets.WallIdleVideo.CachedUrl;
            
            // A background video takes priority. The image is used only when no valid movie URL is
            // present.
            if (!string.IsNullOrEmpty(videoUrl) && videoUrl.IsMovie())
            {
                backgroundVideoPlayer.gameObject.SetActive(true);
                backgroundVideoPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, videoUrl);
                // The loop yields once per frame until playback runs and is not seeking. It also
                // stops as soon as the player reports an error, so a bad file cannot block it
                // forever.
                while ((backgroundVideoPlayer.Control.IsPlaying() is false ||
                    backgroundVideoPlayer.Control.IsSeeking()) && backgroundVideoPlayer.Control.GetLastError() == ErrorCode.None)
                    await UniTask.Yield();
            }
            else if (!string.IsNullOrEmpty(imageUrl) && imageUrl.IsImage())
            {
                // The 0×0 texture is a placeholder. LoadImage resizes it to the decoded image's
                // dimensions.
                Texture2D backgroundTexture = new Texture2D(0, 0);
                // CachedUrl is read here as a local file path, not fetched over the network.
                var data = await File.ReadAllBytesAsync(themeAssets.BackgroundImage.CachedUrl);
                backgroundTexture.LoadImage(data);
                backgroundImage.texture = backgroundTexture;
                backgroundImage.enabled = true;
            }

            if (!string.IsNullOrEmpty(idleVideoUrl) && idleVideoUrl.IsMovie())
            {
                idleVideoPlayer.gameObject.SetActive(true);
                idleVideoPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, idleVideoUrl);
                
                // The idle video is opened and waited on until it can play, then hidden. It ends
                // up loaded but not visible.
                while(idleVideoPlayer.Control.CanPlay() is false && idleVideoPlayer.Control.GetLastError() == ErrorCode.None)
                    await UniTask.Yield();
                
                idleVideoPlayer.gameObject.SetActive(false);
            }
        }

        private void InstantiateMenu()
        {
            GameObject menuObj = Instantiate(navigationMenuPrefab, navigationParent.transform);
            _navigationMenu = menuObj.GetComponentInChildren<INavigationMenu>();
            _navigationMenu.ItemOpened += OnItemOpen;
            _navigationMenu.SetTheme(ViewModel.Theme.MenuTheme);
            _navigationMenu.SetData(ViewModel.RootNavigationItem);
        }

        private void OnItemOpen(NavigationItem navigationItem)
        {
            // Navigation types not listed here open nothing. An Asset that is neither an image nor
            // a movie is also ignored.
            switch (navigationItem.Type)
            {
                case NavigationItemType.Gallery:
                    InstantiateGalleryContainer(navigationItem);
                    break;
                case NavigationItemType.Availability:
                    InstantiateAvailabilityContainer(navigationItem);
                    break;
                case NavigationItemType.Asset:
                    if (navigationItem.Asset.CachedUrl.IsImage())
                        InstantiateImageContainer(navigationItem.Asset);
                    else if (navigationItem.Asset.CachedUrl.IsMovie())
                        InstantiateVideoContainer(navigationItem.Asset);
                    break;
            }
        }

        private async void InstantiateAvailabilityContainer(NavigationItem navigationItem)
        {
            GameObject availabilityContainerObj = Instantiate(availabilityContainerPrefab, containersParent.transform);
            AvailabilityContainerView view = availabilityContainerObj.GetComponent<AvailabilityContainerView>();
            AvailabilityContainerViewModel viewModel = ServiceLocator.Instance.AvailabilityContainerViewModel;
            // The view model is initialised before view.Init, and the container is recorded only
            // after that await finishes. Until then it is not in Containers.
            await viewModel.Init();
            view.Init(viewModel);
            view.OpenPlotDetail += InstantiatePlotDetailContainer;
            view.OnClose += OnContainerClose;
         
            Containers.Add(view);
        }

        private void InstantiateGalleryContainer(NavigationItem navigationItem, Vector2 position = default)
        {
            Gallery gallery = ViewModel.Galleries.FirstOrDefault(g => g.Id == navigationItem.MappedItemId);
            // An id with no matching gallery returns before anything is instantiated, so no empty
            // window appears.
            if (gallery == null)
                return;
            GameObject galleryContainerObj = Instantiate(galleryContainerPrefab, containersParent.transform);
            GalleryContainerView view = galleryContainerObj.GetComponent<GalleryContainerView>();
            GalleryContainerViewModel viewModel = ServiceLocator.Instance.GalleryContainerViewModel;
            viewModel.GalleryTitle = navigationItem.Name;
            viewModel.NavigationItems = (List<NavigationItem>)gallery.Assets;
            view.Init(viewModel);

            Vector2 size = new Vector2(600, 400);
            
            // A position equal to default is (0,0), so passing zero explicitly also gets a random
            // placement.
            if (position == default)
            {
                var safeSize = VectorUtility.ScreenSize - size * 0.5f;
                // The random point is kept at least half the container size from each screen edge.
                // On a 1920×1080 screen with a 600×400 container, x falls in 300–1620 and y in
                // 200–880.
                position = VectorUtility.Random((Vector2.zero + (size * 0.5f)), safeSize);
                
            }
            // OpenContainer is started without awaiting. The handlers below are attached while it
            // runs.
            view.OpenContainer(size, position).Forget();
            
            view.OpenGalleryItem += OnGalleryItemSelected;
            view.OnClose += OnContainerClose;
            
            Containers.Add(view);
        }

        private void OnGalleryItemSelected(CachedAsset asset)
        {
            if (asset.CachedUrl.IsImage())
            {
                InstantiateImageContainer(asset);
            }
            else if (asset.CachedUrl.IsMovie())
            {
                InstantiateVideoContainer(asset);
            }
        }

        private void InstantiateImageContainer(CachedAsset asset)
        {
            GameObject imageContainerObj = Instantiate(imageContainerPrefab, containersParent.transform);
            ImageContainerView view = imageContainerObj.GetComponent<ImageContainerView>();
            ImageContainerViewModel viewModel = ServiceLocator.Instance.ImageContainerViewModel;
            viewModel.ImageAsset = asset;
            view.Init(viewModel);
            view.OnClose += OnContainerClose;

            Containers.Add(view);
        }

        private void InstantiateVideoContainer(CachedAsset asset, Vector2 position = default)
        {
            GameObject videoContainerObj = Instantiate(videoContainerPrefab, containersParent.transform);
            VideoContainerView view = videoContainerObj.GetComponent<VideoContainerView>();
            VideoContainerViewModel viewModel = ServiceLocator.Instance.VideoContainerViewModel;
            // A null asset leaves VideoUrl null instead of throwing here.
            viewModel.VideoUrl = asset?.CachedUrl;

            // Unlike galleries, video windows may land anywhere from (0,0) to the full screen
            // size, with no edge margin.
            view.Position = position == default ? 
                VectorUtility.Random(Vector2.zero, VectorUtility.ScreenSize) : 
                position;
            view.Init(viewModel);
            view.OnClose += OnContainerClose;

            Containers.Add(view);
        }

        private void InstantiatePlotDetailContainer(Plot plot)
        {
            GameObject plotDetailContainerObj = Instantiate(plotDetailContainerPrefab, containersParent.transform);
            PlotDetailContainerView view = plotDetailContainerObj.GetComponent<PlotDetailContainerView>();
            PlotDetailContainerViewModel viewModel = ServiceLocator.Instance.PlotDetailContainerViewModel;
            viewModel.Plot = plot;
            // The position is chosen before Init, and the open animation then uses the view's own
            // Size with this position.
            view.Position = VectorUtility.Random(Vector2.zero, VectorUtility.ScreenSize);
            
            view.Init(viewModel);
            
            view.OpenContainer(view.Size, view.Position).Forget();
            
            view.OpenMedia += OpenPlotDetailMedia;
            view.OnClose += OnContainerClose;
         
            Containers.Add(view);
        }

        private void OpenPlotDetailMedia(CachedAsset asset)
        {
            if (asset.CachedUrl.IsMovie())
            {
                InstantiateVideoContainer(asset);
            }
            else if (asset.CachedUrl.IsImage())
            {
                InstantiateImageContainer(asset);
            }
        }

        /// <summary>
        /// Handlers specific to each container type are removed here before the shared cleanup, so
        /// a closed container stops raising requests back into this canvas.
        /// </summary>
        private void OnContainerClose(ContainerView view)
        {
            if (view is GalleryContainerView galleryContainerView)
            {
                galleryContainerView.OpenGalleryItem -= OnGalleryItemSelected;
            }
            else if (view is AvailabilityContainerView availabilityContainerView)
            {
                availabilityContainerView.OpenPlotDetail -= InstantiatePlotDetailContainer;
            }
            else if (view is PlotDetailContainerView plotDetailContainerView)
            {
                plotDetailContainerView.OpenMedia -= OpenPlotDetailMedia;
            }
            
            RemoveContainer(view);
        }

        public virtual void ClearContainers()
        {
            // The list is copied first because RemoveContainer removes items from Containers.
            // Enumerating the list directly while it changes would throw.
            ContainerView[] views = new ContainerView[Containers.Count];
            Containers.CopyTo(views);
            
            foreach (ContainerView view in views)
            {
                RemoveContainer(view);
            }
        }

        public virtual void RemoveContainer(ContainerView view)
        {
            // Closing is started without waiting. The view model is destroyed and the entry
            // removed straight away, while the close may still be running.
            view.CloseContainer().Forget();
            view.OnClose -= OnContainerClose;
            view.ViewModel.Destroy();
            Containers.Remove(view);
        }
    }
}

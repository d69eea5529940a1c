/*
 * A container panel that lays out its navigation items as pages of thumbnails in a scroller, three
 * columns by two rows per page. Init builds one thumbnail view model per item and loads thumbnail
 * textures one at a time in the background. The scroller then asks this class, as its delegate,
 * for page counts and pages. Choosing a thumbnail leaves fullscreen and passes the asset to
 * OpenGalleryItem. Loaded textures are owned here and destroyed with the view.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Lean.Touch;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.ViewModels;
using BraviLor.Scripts.Views.Container.Gallery;
using TMPro;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.Views
{
    public class GalleryContainerView : ContainerView, IEnhancedScrollerDelegate
    {
        private const int GridColumns = 3;
        private const int GridRows = 2;
        private const int GridCapacity = GridColumns * GridRows;

        public Action<CachedAsset> OpenGalleryItem;

        public string GalleryTitle
        {
            get => galleryTitleText.text;
            set => galleryTitleText.text = value;
        }
        public List<NavigationItem> NavigationItems 
        { 
            get => navigationItems; 
            // Items are stored sorted by Order, so thumbnails and pages follow that order.
            set => navigationItems = value.OrderBy(item => item.Order).ToList(); 
        }

        private readonly List<GalleryThumbnailViewModel> _thumbnailViewModels = new ();
        private readonly CancellationTokenSource _cancellationTokenSource = new ();

        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private TMP_Text galleryTitleText;
        [SerializeField]
        private List<NavigationItem> navigationItems = new ();
        [SerializeField]
        private EnhancedScroller enhancedScroller;
        [SerializeField]
        private GalleryPage pagePrefab;

        public void Init(GalleryContainerViewModel viewModel = null)
        {
            // base.Init creates the bindings, including NavigationItems, before thumbnails are
            // built from the list.
            base.Init(viewModel);
            CreateThumbnails();
            LoadThumbnailTextures(_cancellationTokenSource.Token).Forget();
            enhancedScroller.Delegate = this;
        }
        private void CreateThumbnails()
        {
            foreach (var item in NavigationItems)
            {
                var viewModel = new GalleryThumbnailViewModel(item.Asset, null, item.Name);
                _thumbnailViewModels.Add(viewModel);
            }
        }
        private async UniTask LoadThumbnailTextures(CancellationToken cancellationToken)
        {
            foreach (var viewModel in _thumbnailViewModels)
            {
                var asset = viewModel.CachedAsset;
                // Uses the thumbnail URL when set, otherwise the cached asset's URL; non-image
                // URLs get no texture.
                var assetUrl = !string.IsNullOrEmpty(asset.ThumbnailUrl) ? asset.ThumbnailUrl : asset.CachedUrl;
                if (assetUrl.IsImage())
                {
                    var texture2D = await FileUtility.LoadTexture(assetUrl, cancellationToken);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // A texture that finishes loading after cancellation is destroyed because
                        // no view model will hold it.
                        Destroy(texture2D);
                        return;
                    }
                    viewModel.Texture2D = texture2D;
                }
            }
        }
        protected override void AddBindings()
        {
            base.AddBindings();
            Bindings.Add(new Peppermint.DataBinding.Binding(nameof(GalleryTitle), this, nameof(GalleryTitle)));
            Bindings.Add(new Peppermint.DataBinding.Binding(nameof(NavigationItems), this, nameof(NavigationItems)));
        }
        protected override void OnSizeChange(Vector2 size)
        {
            // Scales the content evenly so its height follows the container: container height 300
            // with content height 600 gives a scale of 0.5.
            var scaleFactor = size.y / content.sizeDelta.y;
            content.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
        }
        public override void OnGestureActive(List<LeanFinger> gestureFingers)
        {
            base.OnGestureActive(gestureFingers);
            // Ends the scroller's own drag so a pinch or twist on the panel doesn't also scroll
            // the pages.
            enhancedScroller.ScrollRect.OnEndDrag(new PointerEventData(EventSystem.current));
        }
        private void OnThumbnailSelected(CachedAsset asset)
        {
            if (IsFullscreen)
            {
                // Fullscreen is left first so the opened item isn't covered by a fullscreen
                // gallery.
                ToggleFullscreen();
            }
            BringToFront();
            OpenGalleryItem?.Invoke(asset);
        }
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // One page per six items, rounded up: 7 items give 2 pages and 0 items give 0.
            return Mathf.CeilToInt(NavigationItems.Count / (float)GridCapacity);
        }
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return 558f;
        }
        /// <summary>
        /// Page n takes view models n*6 to n*6+5, stopping at the end of the list: with 7 items,
        /// page 1 holds only index 6.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            var page = scroller.GetCellView(pagePrefab) as GalleryPage;
            var thumbnailViewModels = new List<GalleryThumbnailViewModel>();
            var viewModelIndexStart = dataIndex * GridCapacity;
            for (var viewModelIndex = viewModelIndexStart; viewModelIndex < viewModelIndexStart + GridCapacity; viewModelIndex++)
            {
                if (viewModelIndex >= _thumbnailViewModels.Count)
                {
                    break;
                }
                thumbnailViewModels.Add(_thumbnailViewModels[viewModelIndex]);
            }
            // Assigned only if unset, so recycled pages keep a single handler.
            page.OnThumbnailSelect ??= OnThumbnailSelected;
            page.SetData(thumbnailViewModels);
            return page;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            // Textures loaded by this view are destroyed here, since they are not released any
            // other way.
            foreach (var viewModel in _thumbnailViewModels)
            {
                if (viewModel.Texture2D != null)
                {
                    Destroy(viewModel.Texture2D);
                }
            }
        }
    }
}

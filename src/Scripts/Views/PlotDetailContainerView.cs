/*
 * Presents one plot as a container. The bound Plot fills the price, disclaimer and dimension rows,
 * and Init merges the plot's assets by Order and splits them between an image gallery and a floor
 * plan gallery. Toolbar buttons toggle the dimensions panel, swap the galleries or add the plot to
 * favourites. Touch gestures on the container end or pause dragging inside the galleries and the
 * dimensions list. Row clicks go to the view model, and gallery taps go to the OpenMedia callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Lean.Touch;
using Peppermint.DataBinding;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.ViewModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LeanTouchHelpers = BraviLor.Scripts.Utilities.LeanTouchHelpers;

namespace BraviLor.Scripts.Views
{
    public class PlotDetailContainerView : ContainerView
    {
        [SerializeField] private RectTransform contentContainer;
        [SerializeField] private TMP_Text price;
        [SerializeField] private TMP_Text helpToBuyPrice;
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text subtitle;
        [SerializeField] private TMP_Text disclaimer;

        [SerializeField] private CanvasGroup leftPanel;
        [SerializeField] private RectTransform dimensionsContainer;
        [SerializeField] private ScrollRect dimensionsScrollRect;
        [SerializeField] private PlotDetailDimensionRow dimensionRowPrefab;
        [SerializeField] private PlotDetailDimensionRow dimensionTotalRowPrefab;
        [SerializeField] private PlotDetailGallery imageGallery;
        [SerializeField] private PlotDetailGallery floorPlanGallery;

        /// <summary>
        /// Created by the first Plot assignment, one row per plot type dimension, and reused on
        /// later assignments; SetDimensionTexts fills them by position.
        /// </summary>
        private readonly List<PlotDetailDimensionRow> _dimensionRows = new List<PlotDetailDimensionRow>();
        private PlotDetailDimensionRow _totalRow;

        private PlotDetailContainerViewModel _viewModel;

        public Action<CachedAsset> OpenMedia;

        /// <summary>
        /// Starts false, matching the zero alpha the left panel gets in Awake.
        /// </summary>
        private bool _leftPanelVisible;
        private bool _floorPlansVisible;
        /// <summary>
        /// Kept so a new toggle can kill a fade that is still running before it starts the next
        /// one.
        /// </summary>
        private Tweener _leftPanelTween;

        private Plot _plot;
        public Plot Plot
        {
            get => _plot;
            set
            {
                _plot = value;
                
                // Instantiate the dimension texts
                if (_dimensionRows == null || _dimensionRows.Count == 0)
                    InstantiateDimensionTexts();
                
                // Texts are refreshed on every assignment, but rows are created only while the
                // list is still empty, so later plots reuse the existing rows.
                SetTexts();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The dimensions panel starts fully transparent and is shown by the Dimensions toolbar
            // button through ToggleLeftPanel.
            leftPanel.alpha = 0f;
            // Taps in either gallery go through the same handler, so both reach OpenMedia.
            imageGallery.OnGalleryItemSelected += OnGalleryItemSelected;
            floorPlanGallery.OnGalleryItemSelected += OnGalleryItemSelected;
        }

        /// <summary>
        /// The view model is stored first because the dimension rows subscribe to its
        /// ToggleDimensionsUnit. The asset step below reads _plot, so the plot must already be
        /// assigned when that step runs.
        /// </summary>
        public void Init(PlotDetailContainerViewModel viewModel = null)
        {
            _viewModel = viewModel;
            
            ButtonTypes.Add(ContainerToolbar.ButtonType.Dimensions);
            ButtonTypes.Add(ContainerToolbar.ButtonType.Mail);
            ButtonTypes.Add(ContainerToolbar.ButtonType.Favourite);
            ButtonTypes.Add(ContainerToolbar.ButtonType.FloorPlan);
            
            base.Init(viewModel);

            // Assets from the plot type, the plot itself and its references are merged and then
            // sorted again by Order across all three lists. Because OrderBy is stable, equal Order
            // values keep the type, plot, reference sequence. Example: orders 3 and 1 from the
            // type and 2 from the plot end up as 1, 2, 3.
            var plotTypeAssets = new List<PlotAsset>(_plot.Type.Assets.OrderBy(asset => asset.Order));
            plotTypeAssets.AddRange(_plot.PlotSpecificAssets.OrderBy(asset => asset.Order));
            plotTypeAssets.AddRange(_plot.PlotReferenceAssets.OrderBy(asset => asset.Order));

            plotTypeAssets = plotTypeAssets.OrderBy(asset => asset.Order).ToList();
            
            // If we have more than 1 item, we can build the full gallery in the left panel...
            if (plotTypeAssets.Count > 1)
            {
                // Only the lowest-Order asset goes to the image gallery, and every remaining asset
                // goes to the floor plan gallery, which starts hidden. With four assets, one is
                // shown as an image and three become floor plans.
                var imageAssets = plotTypeAssets.GetRange(0, 1);
                var floorPlanAssets = plotTypeAssets.GetRange(1, plotTypeAssets.Count - 1);
                
                imageGallery.mediaBackgroundColour = ViewModel.Theme.AdditionalThemeProperties.MediaBackground;
                imageGallery.knobColour = ViewModel.Theme.WallModeTheme.Text;
                imageGallery.Setup(imageAssets);
                
                floorPlanGallery.mediaBackgroundColour = ViewModel.Theme.AdditionalThemeProperties.MediaBackground;
                floorPlanGallery.knobColour = ViewModel.Theme.WallModeTheme.Text;
                floorPlanGallery.Setup(floorPlanAssets, false);
            }
            else
            {
                // otherwise, hide the floor plan button...
                floorPlanGallery.mediaBackgroundColour = ViewModel.Theme.AdditionalThemeProperties.MediaBackground;
                floorPlanGallery.knobColour = ViewModel.Theme.WallModeTheme.Text;
                // With zero or one asset, only the floor plan gallery is set up, and it starts
                // visible. The floor plan button is hidden because there is no second gallery to
                // swap to, and the image gallery is not set up in this case.
                floorPlanGallery.Setup(plotTypeAssets);
                toolbar.SetButtonVisibility(ContainerToolbar.ButtonType.FloorPlan, false);
            }
        }
        
        private void OnGalleryItemSelected(CachedAsset asset)
        {
            // Fullscreen is left before the media callback runs.
            if (IsFullscreen) ToggleFullscreen();
            OpenMedia?.Invoke(asset);
        }

        public override void OnFingerUpdate(LeanFinger finger, LeanTouchHelpers.ILeanTouchHandler.State fingerState)
        {
            base.OnFingerUpdate(finger, fingerState);
            // A finger going down inside the container raises it above other containers, but only
            // while it is not fullscreen.
            if (finger.BubbleUps && fingerState == LeanTouchHelpers.ILeanTouchHandler.State.Down && !IsFullscreen)
                BringToFront();
        }
        
        public override void OnGestureDown(List<LeanFinger> gestureFingers)
        {
            base.OnGestureDown(gestureFingers);
            // A new gesture ends any gallery drag in progress, so the galleries do not keep
            // scrolling under it.
            imageGallery.EndDragging();
            floorPlanGallery.EndDragging();
        }
        
        public override void OnGestureActive(List<LeanFinger> gestureFingers)
        {
            base.OnGestureActive(gestureFingers);
            // While a gesture is active, the dimensions list's drag is ended with a synthetic
            // pointer event and gallery dragging is switched off, so the gesture does not also
            // scroll the content. OnGestureUp turns gallery dragging back on.
            dimensionsScrollRect.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            imageGallery.draggingEnabled = false;
            floorPlanGallery.draggingEnabled = false;
        }

        public override void OnGestureUp(List<LeanFinger> gestureFingers)
        {
            base.OnGestureUp(gestureFingers);
            imageGallery.draggingEnabled = true;
            floorPlanGallery.draggingEnabled = true;
        }

        protected override void AddBindings()
        {
            base.AddBindings();
            Bindings.Add(new Binding(nameof(Plot), this, nameof(Plot)));
            Bindings.Add(new Binding("PlotName", title, "text"));
            Bindings.Add(new Binding("PlotDetail", subtitle, "text"));
        }

        protected override void OnSizeChange(Vector2 size)
        {
            // Scales the content uniformly by the ratio of the new height to its authored height.
            // Example: content 800 high in a container 400 high gets a scale of 0.5 on both axes,
            // keeping its layout proportions.
            var scaleFactor = size.y / contentContainer.sizeDelta.y;
            contentContainer.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
        }

        private void SetTexts()
        {
            SetPriceText();
            disclaimer.SetText(Plot.Type.Disclaimer);
            SetDimensionTexts();
        }

        private void SetPriceText()
        {
            price.SetText(Plot.PriceText);
            // The help to buy line is switched on only for an available plot with a positive help
            // to buy price. N0 adds thousands separators, so 250000 with a £ currency gives
            // £250,000 - HELP TO BUY under an English culture.
            if (Plot.StatusName == "Available" && Plot.HelpedToBuyPrice > 0)
            {
                helpToBuyPrice.gameObject.SetActive(true);
                helpToBuyPrice.SetText($"{Plot.RawCurrency}{Plot.HelpedToBuyPrice:N0} - HELP TO BUY");
            }
        }

        private void InstantiateDimensionTexts()
        {
            // First instantiate the rows we need
            for (var i = 0; i < Plot.Type.Dimensions.Count; i++)
            {
                var row =  Instantiate(dimensionRowPrefab, dimensionsContainer).GetComponent<PlotDetailDimensionRow>();
                // Every odd-indexed row loses its background colour, striping the list: rows 0, 2
                // and 4 keep the prefab background, and rows 1 and 3 are clear.
                if (i % 2 != 0) row.background.color = Color.clear;
                // Clicking any row, including the total row, asks the view model to toggle the
                // dimension unit; these handlers are removed in OnDestroy.
                row.OnClick += _viewModel.ToggleDimensionsUnit;
                _dimensionRows.Add(row);
            }

            // The total row is created only when the plot type has a non-blank Area; otherwise
            // _totalRow stays null and every later use of it is skipped.
            if (!string.IsNullOrWhiteSpace(Plot.Type.Area))
            {
                var totalRow =  Instantiate(dimensionTotalRowPrefab, dimensionsContainer).GetComponent<PlotDetailDimensionRow>();
                totalRow.OnClick += _viewModel.ToggleDimensionsUnit;
                _totalRow = totalRow;
            }
        }

        private void SetDimensionTexts()
        {
            // Dimensions are written in Order order and matched to rows by position. The loop runs
            // over the existing rows, which were created from the dimension count of the first
            // plot.
            var orderedDimensions = Plot.Type.Dimensions.OrderBy(d => d.Order).ToList();
            
            // Populate the key and vals
            for (var i = 0; i < _dimensionRows.Count; i++)
            {
                var dimension = orderedDimensions[i];
                var row = _dimensionRows[i];
                row.key.SetText(dimension.Description);
                row.value.SetText(dimension.SelectedDimension);
            }

            if (_totalRow != null)
            {
                _totalRow.key.SetText("Total Area");
                _totalRow.value.SetText(Plot.Type.Area);
            }
        }

        protected override void OnButtonRelease(ContainerToolbar.ButtonType buttonType)
        {
            base.OnButtonRelease(buttonType);
            if (buttonType == ContainerToolbar.ButtonType.Dimensions)
            {
                ToggleLeftPanel();
            } else if (buttonType == ContainerToolbar.ButtonType.FloorPlan)
            {
                ToggleGalleries();
            } else if (buttonType == ContainerToolbar.ButtonType.Favourite)
            {
                AddToFavourites();
            }
        }

        private void ToggleLeftPanel()
        {
            // Flipped first, so the fade target, the completion callback and the alignment all see
            // the new state.
            _leftPanelVisible = !_leftPanelVisible;
            _leftPanelTween?.Kill();
            var newAlpha = _leftPanelVisible ? 1f : 0f;
            // Interactivity changes only when the 0.1 second fade ends. A panel being shown
            // ignores input until it is fully visible, and a panel being hidden still takes input
            // while it fades.
            _leftPanelTween = leftPanel.DOFade(newAlpha, 0.1f).OnComplete(() =>
            {
                leftPanel.interactable = _leftPanelVisible;
                leftPanel.blocksRaycasts = _leftPanelVisible;
            });
            // Gallery images move to a pivot of 1 while the panel is visible and back to the
            // centre pivot of 0.5 when it is hidden.
            imageGallery.AlignImages(_leftPanelVisible ? 1f : 0.5f);
            floorPlanGallery.AlignImages(_leftPanelVisible ? 1f : 0.5f);
        }

        private void ToggleGalleries()
        {
            // The image gallery starts visible and the floor plan gallery starts hidden, so
            // toggling both swaps which one is shown.
            imageGallery.Toggle();
            floorPlanGallery.Toggle();
        }

        private async void AddToFavourites()
        {
            var didAdd = await _viewModel.AddToFavourites();
            if (!didAdd) // didnt add, revert the state of the fav
                toolbar.ToggleButton(ContainerToolbar.ButtonType.Favourite);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the same delegates that InstantiateDimensionTexts and Awake added.
            foreach (var element in _dimensionRows)
                element.OnClick -= _viewModel.ToggleDimensionsUnit;

            if (_totalRow != null)
            {
                _totalRow.OnClick -= _viewModel.ToggleDimensionsUnit;
            }
            
            imageGallery.OnGalleryItemSelected -= OnGalleryItemSelected;
            floorPlanGallery.OnGalleryItemSelected -= OnGalleryItemSelected;
        }
    }
}

/*
 * Shows a scrollable, sortable table of plots inside a container window, with the column layout
 * taken from a header view. Init passes the listing settings to the header and then loads the
 * rows. The scroller calls back into this class for the row count, the row height and each row
 * view. It reuses row views, so each one is set up once and subscribed once. Header sort events
 * reorder Plots and reload the scroller. Picking a row leaves fullscreen and raises
 * OpenPlotDetail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using EnhancedUI.EnhancedScroller;
using Lean.Touch;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.App;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.ViewModels;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.Views
{
    public class AvailabilityContainerView : ContainerView, IEnhancedScrollerDelegate
    {
        [SerializeField] private AvailabilityItemView itemPrefab;
        [SerializeField] private AvailabilityHeaderView header;
        [SerializeField] private EnhancedScroller enhancedScroller;
        [SerializeField] private RectTransform content;
        
        /// <summary>
        /// Every row view ever handed to the scroller, recycled or not, is kept here. This lets
        /// column sizes be pushed to all of them and their OnSelected handlers be removed on
        /// destroy.
        /// </summary>
        private readonly List<AvailabilityItemView> _activeItems = new();

        public List<Plot> Plots { get; set; } = new();
        
        public List<PlotListingSettings> PlotListingSettingsList { get; set; } = new();

        /// <summary>
        /// Column widths come from the header, read a frame after loading. They stay null until
        /// LateUpdateSize first runs, so rows built earlier get null sizes until it pushes the real
        /// ones.
        /// </summary>
        private Dictionary<PlotListingPropertyType, float> _plotPropertySize;

        private Dictionary<int, float> _customPropertySize;

        public Action<Plot> OpenPlotDetail;

        protected override void Awake()
        {
            base.Awake();
            
            AvailabilityHeaderView.OnSelected += OnSelected;
            AvailabilityHeaderView.OnCustomSelected += OnCustomSelected;
            
            // The scroller asks this object for counts, sizes and views, so the delegate must be
            // set before any ReloadData call.
            enhancedScroller.Delegate = this;
        }

        public void Init(AvailabilityContainerViewModel viewModel)
        {
            base.Init(viewModel);
            
            LoadPlotListingSettings();
            LoadPlots();
        }

        #region IEnhancedScrollerDelegate Methods
        
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return Plots.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every row has the same fixed height of 30 units, whatever the plot data.
            return 30f;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // The scroller hands back either a recycled view or a new instance of itemPrefab. The
            // Is*Set flags mean listing settings and sizes are applied only once per instance, not
            // on every reuse.
            AvailabilityItemView view = enhancedScroller.GetCellView(itemPrefab) as AvailabilityItemView;
            if (view == null)
                throw new NullReferenceException();
            
            if (view.IsSettingSet is false)
                view.SetListingSetting(PlotListingSettingsList);
            if (view.IsSizeSet is false)
                view.SetPropertySize(_plotPropertySize);
            if (view.IsCustomSizeSet is false)
                view.SetCustomPropertySize(_customPropertySize);
            
            Plot plot = Plots[dataIndex];
            view.SetData(plot);
            // Even data indexes get the background and odd ones do not, which gives alternating
            // row shading. Indexes 0, 2, 4 are shaded; 1, 3 are plain.
            view.ToggleBackground(dataIndex % 2 == 0);

            // A recycled view passes through here many times. The membership check keeps
            // OnItemSelected subscribed once per instance, so one tap raises one detail request.
            if (_activeItems.Contains(view) is false)
            {
                view.OnSelected += OnItemSelected;
                _activeItems.Add(view);
            }
            
            return view;
        }

        #endregion

        private void OnItemSelected(Plot plot)
        {
            if (IsFullscreen)
            {
                ToggleFullscreen();
            }
            
            BringToFront();
            
            OpenPlotDetail?.Invoke(plot);
        }

        protected override void AddBindings()
        {
            base.AddBindings();
            Bindings.Add(new Peppermint.DataBinding.Binding(nameof(Plots), this, nameof(Plots)));
            Bindings.Add(new Peppermint.DataBinding.Binding(nameof(PlotListingSettingsList), this, nameof(PlotListingSettingsList)));
        }

        protected override void OnSizeChange(Vector2 size)
        {
            base.OnSizeChange(size);
            // The content is scaled uniformly to fit the new container height. For example, a new
            // height of 600 against a content height of 300 gives a scale of 2 on both x and y.
            float scale = size.y / content.sizeDelta.y;
            content.localScale = new Vector3(scale, scale, 1);
        }

        private async void LateUpdateSize()
        {
            // Sizes are read from the header one frame after this call rather than right away.
            // They are then pushed to every row view already created.
            await UniTask.DelayFrame(1);

            _plotPropertySize = header.GetPropertySize();
            _customPropertySize = header.CustomPropertySize();
            
            foreach (AvailabilityItemView item in _activeItems)
            {
                item.SetPropertySize(_plotPropertySize);
                item.SetCustomPropertySize(_customPropertySize);
            }
        }

        private async void LoadPlots()
        {
            // LateUpdateSize is started but not awaited. This method waits its own frame before
            // reloading, so the two continue independently.
            LateUpdateSize();
            
            await UniTask.DelayFrame(1);
            
            enhancedScroller.ReloadData();
        }

        private void LoadPlotListingSettings()
        {
            header.SetListingSetting(PlotListingSettingsList);
        }

        private void OnCustomSelected(int customId)
        {
            // Plots without the selected custom field get a null key. OrderBy is stable, so plots
            // with equal keys keep the order left by the previous sort.
            Plots = Plots.OrderBy(x => x.CustomFields.Find(field => field.CustomFieldId == customId)?.FieldValue).ToList();
            LoadPlots();
        }
        
        private void OnSelected(PlotListingPropertyType propertyType)
        {
            switch (propertyType)
            {
                case PlotListingPropertyType.None:
                    break;
                case PlotListingPropertyType.Area:
                    Plots = Plots.OrderBy(x => x.Type.Area).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.Description:
                    // Each case assigns a new sorted list instead of sorting in place. Because the
                    // sort is stable, ties keep the order from the last column sorted.
                    Plots = Plots.OrderBy(x => x.Description).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.Floor:
                    Plots = Plots.OrderBy(x => x.StoreyCount).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.Location:
                    Plots = Plots.OrderBy(x => x.Location).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.Name:
                    Plots = Plots.OrderBy(x => x.Name).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.Price:
                    Plots = Plots.OrderBy(x => x.Price).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.Storey:
                    Plots = Plots.OrderBy(x => x.StoreyCount).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.BaseStorey:
                    Plots = Plots.OrderBy(x => x.BaseStorey).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.PlotNumber:
                    // Plot numbers are sorted by length first and then as text, so "9" comes
                    // before "10", which a plain text sort would reverse.
                    Plots = Plots.OrderBy(x => x.Number.Length).ThenBy(x => x.Number).ToList();
                    LoadPlots();
                    break;
                case PlotListingPropertyType.NumberOfBeds:
                    Plots = Plots.OrderBy(x => x.Type.NumberBeds).ToList();
                    LoadPlots();
                    break;
                // These two types, and any unlisted type, leave the order unchanged and do not
                // reload.
                case PlotListingPropertyType.PlotTypeName:
                case PlotListingPropertyType.PlotTypeDescription:
                default:
                    break;
            }
        }

        public override void OnGestureActive(List<LeanFinger> gestureFingers)
        {
            base.OnGestureActive(gestureFingers);
            // A synthetic end-drag is sent to the scroll rect so an active container gesture stops
            // the list from continuing its own drag.
            enhancedScroller.ScrollRect.OnEndDrag(new PointerEventData(EventSystem.current));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // The header events are static, so they would keep calling this destroyed view unless
            // they are removed here.
            AvailabilityHeaderView.OnSelected -= OnSelected;
            AvailabilityHeaderView.OnCustomSelected -= OnCustomSelected;
            
            foreach (AvailabilityItemView item in _activeItems)
            {
                item.OnSelected -= OnItemSelected;
            }
        }
    }
}

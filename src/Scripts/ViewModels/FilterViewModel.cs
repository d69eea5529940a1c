/*
 * Filters a development's plots by price, bedroom count and availability status, and marks plots
 * and plot containers as inside or outside the filter. The constructor starts an async load of
 * plots, containers and status filters, and derives price and bedroom limits once the plots are
 * loaded. Changing a selected range or toggling a status filter only sets a dirty flag. A
 * one-second loop started by StartUpdating recomputes the boundaries on the next tick when that
 * flag is set, narrows Plots to the matching subset and raises FiltersUpdated. StopUpdating
 * cancels the loop and ignores later changes until updating restarts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Services;
using BraviLor.Scripts.ViewModels;
using UnityEngine;

namespace BraviLor.Scripts.ViewModels
{
    public class FilterViewModel : ViewModel<FilterViewModel>
    {
        #region Attributes
        
        /// <summary>
        /// Raised once after each recomputation done by the update loop, not once per setter call.
        /// </summary>
        public event EventHandler FiltersUpdated;
        
        private readonly ApplicationViewModel _appViewModel;
        private readonly IGetPlotsService _plotsService;
        private readonly IGetRootPlotContainersService _rootPlotContainersService;
        private readonly IGetThemeService _themeService;
        /// <summary>
        /// Holds one entry per availability status in the theme, except the hidden one; it stays
        /// null until FillStatusFiltersArray runs.
        /// </summary>
        private List<PlotStatusFilter> _statusFilters;
        /// <summary>
        /// Set by FilterIsDirty and cleared by the tick after recomputing, so several changes
        /// within one second cost one recomputation.
        /// </summary>
        private bool _isFilterBoundaryChanged;
        /// <summary>
        /// While false, FilterIsDirty ignores changes; StopUpdating clears it and StartUpdating
        /// sets it again.
        /// </summary>
        private bool _canSetFilterToDirty = true;
        private double _selectedBedroomMin;
        private double _selectedBedroomMax;
        /// <summary>
        /// Selected prices share the units of PriceMin and PriceMax, which are plot prices divided
        /// by 1000.
        /// </summary>
        private double _selectedPriceMin;
        private double _selectedPriceMax;
        private string _currency;
        private List<PlotContainer> _plotContainers;
        /// <summary>
        /// Full unfiltered plot list; Plots exposes the filtered subset.
        /// </summary>
        private List<Plot> _plotList = new List<Plot>();
        private List<Plot> _filteredPlotList = new List<Plot>();
        /// <summary>
        /// Token source for the update loop; StartUpdating replaces it each time it is called.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Getters/Setters
        /// <summary>
        /// Plain auto-properties: the outer limits of the selectable ranges, with prices divided by
        /// 1000. Changing them raises no notification.
        /// </summary>
        public double PriceMin { get; set; }
        
        public double PriceMax { get; set; }
        
        public double BedroomMin { get; set; }
        
        public double BedroomMax { get; set; }
        
        /// <summary>
        /// Each selected-range setter stores the value and marks the filter dirty without raising a
        /// property change; the recomputation waits for the next loop tick.
        /// </summary>
        public double SelectedBedroomMin
        {
            get => _selectedBedroomMin;
            set
            {
                _selectedBedroomMin = value;
                FilterIsDirty();
            }
        }
        
        public double SelectedBedroomMax
        {
            get => _selectedBedroomMax;
            set
            {
                _selectedBedroomMax = value;
                FilterIsDirty();
            }
        }
        
        public double SelectedPriceMin
        {
            get => _selectedPriceMin;
            set
            {
                _selectedPriceMin = value;
                FilterIsDirty();
            }
        }
        
        public double SelectedPriceMax
        {  
            get => _selectedPriceMax;
            set
            {
                _selectedPriceMax = value;
                FilterIsDirty();
            }
        }

        public List<PlotStatusFilter> StatusFilters
        {
            get => _statusFilters;
            set => SetProperty(ref _statusFilters, value);
        }
        
        public string Currency
        {
            get => _currency;
            set => SetProperty(ref _currency, value);
        }
        
        public List<Plot> Plots
        {
            get => _filteredPlotList;
            set => SetProperty(ref _filteredPlotList, value);
        }
        
        public List<PlotContainer> PlotContainers
        {
            get => _plotContainers;
            set => SetProperty(ref _plotContainers, value);
        }
        #endregion

        /// <summary>
        /// InitializeFilterViewModel is async void, so the constructor returns while the plots are
        /// still loading.
        /// </summary>
        public FilterViewModel(ApplicationViewModel appViewModel, IGetPlotsService plotsService, IGetRootPlotContainersService rootPlotContainersService, IGetThemeService themeService)
        {
            _appViewModel = appViewModel;          
            _plotsService = plotsService;          
            _rootPlotContainersService = rootPlotContainersService;          
            _themeService = themeService;          
            InitializeFilterViewModel();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Expects initialisation to have filled StatusFilters. Does not call the base Destroy, so
        /// no warning is logged.
        /// </summary>
        public override void Destroy()
        {
            foreach (var statusFilter in StatusFilters)
            {
                statusFilter.PropertyChanged -= OnFilterStatusChanged;
            }
        }

        /// <summary>
        /// Marks every container and plot as inside the filter without changing the selected
        /// ranges, the status filters or Plots. A null container list is treated as empty.
        /// </summary>
        public void Reset()
        {
            // Reset all containers back to in filter
            foreach (PlotContainer container in _plotContainers ?? new List<PlotContainer>())
            {
                container.IsInFilterBoundary = true;
            }

            foreach (Plot plot in _plotList)
            {
                plot.IsInFilterBoundary = true;
            }
        }

        /// <summary>
        /// Loads in a fixed order: plots first, with a null result replaced by an empty list, then
        /// containers, then limits, then status filters. Subscription comes last because it needs
        /// the filled StatusFilters list.
        /// </summary>
        private async void InitializeFilterViewModel()
        {

            // Get Plots
            _plotList = await _plotsService.Get(_appViewModel.RootDevelopmentInfo) ?? new List<Plot>();
            // At first Plots is the same list instance as _plotList, so it shows every plot.
            Plots = _plotList;
            
            // Get Plot Containers
            PlotContainers = await _rootPlotContainersService.Get(_appViewModel.RootDevelopmentInfo);
            
            CalculatePriceAndBedroomLimits();
            await FillStatusFiltersArray();
            SubscribeToStatusFilters();
        }

        /// <summary>
        /// Derives the selectable ranges from the plots, with prices in thousands: plots priced
        /// 150000 and 420000 give PriceMin 150 and PriceMax 420. Min and Max throw on an empty
        /// list, and the catch then applies the defaults. Afterwards the selected ranges are reset
        /// to the full limits, which marks the filter dirty.
        /// </summary>
        public void CalculatePriceAndBedroomLimits()
        {
            // Set Limits Based on subPlot
            try
            {
                if (_plotList != null)
                {
                    PriceMin = _plotList.Min((plot) => plot.Price) / 1000;
                    PriceMax = _plotList.Max((plot) => plot.Price) / 1000;
                    BedroomMin = _plotList.Min((plot) => plot.Type.NumberBeds);
                    BedroomMax = _plotList.Max((plot) => plot.Type.NumberBeds);
                }
                else
                {
                    SetDefaultLimitValues();
                }
            }
            catch (Exception e)
            {
                SetDefaultLimitValues();
            }

            // Runs after both branches. If every plot is priced 0, the price range becomes 0 to
            // 5000, while the default maximum of 500 is left unchanged.
            if (PriceMax == 0)
                PriceMax = 5000;
            if (BedroomMax == 0)
                BedroomMax = 4;

            SelectedPriceMin = PriceMin;
            SelectedPriceMax = PriceMax;
            SelectedBedroomMin = BedroomMin;
            SelectedBedroomMax = BedroomMax;

            if (_plotList != null)
            {
                // Currency comes from the lowest-numbered plot. An empty list gets the same
                // fallback literal that SetDefaultLimitValues uses.
                if (_plotList.Count > 0)
                {
                    // Get Currency
                    Currency = _plotList.OrderBy((plot) => plot.Number).ToList()[0].RawCurrency;
                }
                else{
                    Currency = "�";
                }
            }
        }

        /// <summary>
        /// Called once per loop iteration. It does nothing unless something marked the filter dirty
        /// since the last tick, so FiltersUpdated fires only when a recomputation ran.
        /// </summary>
        private void OnFilterUpdateTick()
        {
            if (!_isFilterBoundaryChanged)
                return;

            CheckContainersAreInFilterBoundary();
            _isFilterBoundaryChanged = false;
            
            // Send Filter Update Event
            FiltersUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void SetDefaultLimitValues()
        {
            PriceMin = 0;
            PriceMax = 500;
            BedroomMin = 1;
            BedroomMax = 4;
            Currency = "�";
        }

        /// <summary>
        /// Builds one enabled filter per theme availability status, skipping the one whose name
        /// matches Constants.HiddenStatusName in any letter case. Status holds the theme entry's
        /// Id, which CheckPlotIsInStatusFilter compares with Plot.Status.
        /// </summary>
        private async UniTask FillStatusFiltersArray()
        {
            StatusFilters = new List<PlotStatusFilter>();
            var availabilityStatusTheme = await _themeService.Get(_appViewModel.RootDevelopmentInfo);
            foreach (var availabilityTheme in availabilityStatusTheme.AvailabilityStatusThemeList)
            {
                if(string.Equals(availabilityTheme.Name, Constants.HiddenStatusName, StringComparison.OrdinalIgnoreCase))
                    continue;

                StatusFilters.Add(new PlotStatusFilter
                {
                    FilterName = availabilityTheme.Name,
                    Status = availabilityTheme.Id,
                    IsOn = true,
                    Color = availabilityTheme.Color
                });
            }
        }

        private void SubscribeToStatusFilters()
        {
            foreach (var statusFilter in StatusFilters)
            {
                statusFilter.PropertyChanged += OnFilterStatusChanged;
            }
        }

        /// <summary>
        /// Any property change on a filter, such as toggling IsOn, marks the filter dirty.
        /// </summary>
        private void OnFilterStatusChanged(object sender, string e)
        {
            FilterIsDirty();
        }

        /// <summary>
        /// A plot is inside when its status is among the enabled filters and its price and bedrooms
        /// fall within the selected ranges; Plots becomes those plots in their original order. A
        /// container that is not BlockFloor is inside when at least one of its sub-plots is inside.
        /// Containers with null AllSubPlots keep their flag, and BlockFloor containers are not
        /// updated here.
        /// </summary>
        private void CheckContainersAreInFilterBoundary()
        {
            if (_appViewModel == null) 
                return;
            
            if (_plotContainers == null && _plotList == null) 
                return;
            
            // Plots
            foreach (Plot plot in _plotList)
            {
                plot.IsInFilterBoundary = CheckPlotIsInStatusFilter(plot) && CheckPlotIsInPriceAndBedroomFilters(plot);
            }

            Plots = _plotList.Where((plot) => plot.IsInFilterBoundary).ToList();

            // Plot Containers
            if (_plotContainers == null)
                return;
            
            foreach (var container in _plotContainers.FindAll((container) => container.Type != PlotContainerTypes.BlockFloor))
            {
                if (container.AllSubPlots == null)
                    continue;
                
                // TrueForAll returns true on an empty list, so a container with an empty
                // AllSubPlots list is marked outside.
                container.IsInFilterBoundary = !container.AllSubPlots.TrueForAll((plot) => !plot.IsInFilterBoundary);
            }
        }
        
        /// <summary>
        /// Selected prices are in thousands, so they are scaled by 1000 before comparing: selected
        /// values 150 and 420 accept prices from 150000 to 420000 inclusive. The bedroom bounds are
        /// inclusive too.
        /// </summary>
        private bool CheckPlotIsInPriceAndBedroomFilters(Plot subPlot)
        {
            if (subPlot.Price < SelectedPriceMin * 1000)
                return false;
            if (subPlot.Price > SelectedPriceMax * 1000)
                return false;

            if (subPlot.Type.NumberBeds < SelectedBedroomMin)
                return false;
            
            if (subPlot.Type.NumberBeds > SelectedBedroomMax)
                return false;

            return true;
        }
        
        /// <summary>
        /// Rebuilds the set of enabled statuses for every plot it checks. A plot whose status
        /// matches no filter, including the skipped hidden status, never passes.
        /// </summary>
        private bool CheckPlotIsInStatusFilter(Plot subPlot)
        {
            // create list of filters turned on
            var onFilters = new List<int>();
            foreach (var filter in StatusFilters)
            {
                if (filter.IsOn)
                    onFilters.Add(filter.Status);
            }

            // check the status of the plot is contained in the filters - else return false
            return onFilters.Contains(subPlot.Status);
        }
        
        public void FilterIsDirty()
        {
            if (!_canSetFilterToDirty) 
                return;
            
            _isFilterBoundaryChanged = true;
        }
        
        /// <summary>
        /// Cancels the running loop and blocks dirty marks, so changes made while stopped do not
        /// set the flag.
        /// </summary>
        public void StopUpdating()
        {
            this._canSetFilterToDirty = false;
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Cancels any loop that is running before it starts a new one with a fresh token source,
        /// so repeated calls leave a single loop running.
        /// </summary>
        public void StartUpdating()
        {
            this._canSetFilterToDirty = true;
        
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            LateUpdate().Forget();
        }
        
        /// <summary>
        /// Waits one second of scaled time on the Update player loop and then runs a tick.
        /// Cancelling the token makes Delay throw OperationCanceledException, which ends the loop.
        /// </summary>
        private async UniTaskVoid LateUpdate()
        {
            // The token is read once, so a later StartUpdating affects this loop only by
            // cancelling it.
            var token = _cancellationTokenSource.Token;
            while (!token.IsCancellationRequested)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(1), false, PlayerLoopTiming.Update, token);
                OnFilterUpdateTick();
            }
        }
    }
}

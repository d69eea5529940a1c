/*
 * Supplies the plot list and plot listing settings for the active development. Init loads the
 * settings for ApplicationViewModel.ActiveDevelopmentInfo through IGetPlotListingSettingsService
 * and takes the current plots from FilterViewModel. After construction, every FiltersUpdated event
 * pulls FilterViewModel.Plots again, so this list follows the active filter.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.App;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Services;

namespace BraviLor.Scripts.ViewModels
{
    public class AvailabilityContainerViewModel : ContainerViewModel
    {
        private readonly ApplicationViewModel _applicationViewModel;
        private readonly FilterViewModel _filterViewModel;
        private readonly IGetPlotListingSettingsService _getPlotListingSettingsService;
        private readonly IGetPlotsService _getPlotsService;

        private List<Plot> _plots = new List<Plot>();
        private List<PlotListingSettings> _plotListingSettingsList = new List<PlotListingSettings>();

        public AvailabilityContainerViewModel(ApplicationViewModel applicationViewModel,
            FilterViewModel filterViewModel, IGetThemeService getThemeService,
            IGetPlotListingSettingsService getPlotListingSettingsService,
            IGetPlotsService getPlotsService) : base(applicationViewModel, getThemeService)
        {
            _applicationViewModel = applicationViewModel;
            _filterViewModel = filterViewModel;

            _getPlotListingSettingsService = getPlotListingSettingsService;
            _getPlotsService = getPlotsService;

            // The handler is subscribed before Init runs, so a filter change while the settings
            // are still loading already updates Plots.
            _filterViewModel.FiltersUpdated += FilterViewModelOnFiltersUpdated;
        }

        public List<Plot> Plots
        {
            get => _plots;
            set => SetProperty(ref _plots, value);
        }

        public List<PlotListingSettings> PlotListingSettingsList
        {
            get => _plotListingSettingsList;
            set => SetProperty(ref _plotListingSettingsList, value);
        }

        public async UniTask Init()
        {
            var developmentInfo = _applicationViewModel.ActiveDevelopmentInfo;

            // This writes the backing field directly, so unlike the Plots assignment below it does
            // not pass through SetProperty.
            _plotListingSettingsList = await _getPlotListingSettingsService.Get(developmentInfo);

            Plots = _filterViewModel.Plots;
        }

        private void FilterViewModelOnFiltersUpdated(object sender, EventArgs e)
        {
            // The sender and event arguments are ignored; the handler always rereads the filter's
            // current Plots.
            Plots = _filterViewModel.Plots;
        }
    }
}

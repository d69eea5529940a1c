/*
 * Presents one plot in a detail container. Setting Plot builds its display name and a rich-text
 * detail line. The view model can also switch the measurement units of the plot types and add the
 * plot to the user's favourites. It listens to the application's PlotsUpdated callback and
 * re-notifies Plot so that bound views refresh, and Destroy removes that listener.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Services;

namespace BraviLor.Scripts.ViewModels
{
    public class PlotDetailContainerViewModel : ContainerViewModel
    {
        private Plot _plot;
        private string _plotName;
        private string _plotDetail;

        /// <summary>
        /// The texts are built from the incoming value before it is stored. The value must not be
        /// null, since SetTexts reads its members.
        /// </summary>
        public Plot Plot
        {
            get => _plot;
            set
            {
                SetTexts(value);
                SetProperty(ref _plot, value);
            }
        }
        
        public string PlotName
        {
            get => _plotName;
            set => SetProperty(ref _plotName, value);
        }

        public string PlotDetail
        {
            get => _plotDetail;
            set => SetProperty(ref _plotDetail, value);
        }

        private readonly ApplicationViewModel _applicationViewModel;
        private readonly IGetPlotsService _getPlotsService;
        private readonly IFavouritesService _favouritesService;
        
        public PlotDetailContainerViewModel(ApplicationViewModel applicationViewModel, IGetThemeService getThemeService, IGetPlotsService getPlotsService, IFavouritesService favouritesService) : base(applicationViewModel, getThemeService)
        {
            _applicationViewModel = applicationViewModel;
            _getPlotsService = getPlotsService;
            _favouritesService = favouritesService;
            _applicationViewModel.PlotsUpdated += UpdatePlot;
        }
        
        /// <summary>
        /// Flips the unit relative to the current plot's type and writes it to every plot the
        /// service returns for the active development, so all plots show the same unit. For
        /// example, if the current plot is metric, every plot is set to non-metric. PlotsUpdated
        /// then makes each listener, this one included, re-notify.
        /// </summary>
        public async void ToggleDimensionsUnit()
        {
            bool newUnit = !_plot.Type.IsMetric;
            List<Plot> allPlots = await _getPlotsService.Get(_applicationViewModel.ActiveDevelopmentInfo);
            foreach (var plot in allPlots)
            {
                plot.Type.IsMetric = newUnit;
            }
            
            _applicationViewModel.PlotsUpdated?.Invoke();
        }

        /// <summary>
        /// Returns false without calling the service when no user email is set. Otherwise it sends
        /// only the current plot's Id, together with the active development's registration key.
        /// </summary>
        public async Task<bool> AddToFavourites()
        {
            string email = _applicationViewModel.UserEmail;
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }
            
            List<int> plotIds = new List<int> {_plot.Id};
            return await _favouritesService.AddPlotsToFavourites(email, plotIds, _applicationViewModel.ActiveDevelopmentInfo.RegistrationKey);
        }

        private void UpdatePlot()
        {
            NotifyPropertyChanged(nameof(Plot));
        }

        /// <summary>
        /// A plot numbered 12 gets the PlotName "Plot 12". The detail line joins the name,
        /// location, floor name and type description with a dimmed slash separator made of
        /// TextMeshPro alpha tags, and skips each blank part. The floor name is added only when
        /// ParentBuildingFloor is set and is not "-".
        /// </summary>
        private void SetTexts(Plot plot)
        {
            PlotName = "Plot " + plot.Number;
            string location = !string.IsNullOrWhiteSpace(plot.Location) ? "<alpha=#66> / <alpha=#FF>" + plot.GetLocationText("<alpha=#66> / <alpha=#FF>") : "";
            string plotDetailStr = plot.Name + location;
            
            if (!string.IsNullOrWhiteSpace(plot.ParentBuildingFloor) && plot.ParentBuildingFloor != "-")
            {
                plotDetailStr += "<alpha=#66> / <alpha=#FF>" + plot.ParentFloorName;
            }

            if (!string.IsNullOrWhiteSpace(plot.Type.Description))
            {
                plotDetailStr += "<alpha=#66> / <alpha=#FF>" + plot.Type.Description;
            }
            PlotDetail = plotDetailStr;
        }

        public override void Destroy()
        {
            base.Destroy();
            _applicationViewModel.PlotsUpdated -= UpdatePlot;
        }
    }
}

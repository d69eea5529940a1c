/*
 * Asynchronously gets a list of PlotListingSettings, from the App models, for one DevelopmentInfo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.App;

namespace BraviLor.Scripts.Services
{
    public interface IGetPlotListingSettingsService
    {
        Task<List<PlotListingSettings>> Get(DevelopmentInfo developmentInfo);
    }
}

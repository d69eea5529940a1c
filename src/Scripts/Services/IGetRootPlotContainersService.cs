/*
 * Asynchronously gets a list of PlotContainer objects for a DevelopmentInfo, returned through a
 * Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Services
{
    public interface IGetRootPlotContainersService
    {
        Task<List<PlotContainer>> Get(DevelopmentInfo developmentInfo);
    }
}

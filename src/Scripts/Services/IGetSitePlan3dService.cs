/*
 * Asynchronously gets a list of Siteplan3D objects for one DevelopmentInfo, returned through a
 * Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Services
{
    public interface IGetSitePlan3dService
    {
        Task<List<Siteplan3D>> Get(DevelopmentInfo developmentInfo);
    }
}

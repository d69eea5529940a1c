/*
 * Asynchronously gets the list of Gallery objects for one DevelopmentInfo, wrapped in a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Services
{
    public interface IGetGalleriesService
    {
        Task<List<Gallery>> Get(DevelopmentInfo developmentInfo);
    }
}

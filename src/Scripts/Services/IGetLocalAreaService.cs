/*
 * Asynchronously gets the LocalArea model, from the LocalArea namespace, for one DevelopmentInfo.
 */
using System.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.LocalArea;

namespace BraviLor.Scripts.Services
{
    public interface IGetLocalAreaService
    {
        Task<LocalArea> Get(DevelopmentInfo developmentInfo);
    }
}

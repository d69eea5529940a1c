/*
 * Asynchronously gets the GdprInfo for a given DevelopmentInfo.
 */
using System.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Services
{
    public interface IGdprInfoService
    {
        Task<GdprInfo> Get(DevelopmentInfo developmentInfo);
    }
}

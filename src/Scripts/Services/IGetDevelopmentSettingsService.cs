/*
 * Asynchronously resolves a DevelopmentInfo to its DevelopmentSettings through a Task.
 */
using System.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Services
{
    public interface IGetDevelopmentSettingsService
    {
        Task<DevelopmentSettings> Get(DevelopmentInfo developmentInfo);
    }
}

/*
 * Asynchronously gets the Theme for a given DevelopmentInfo through a Task.
 */
using System.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Services
{
    public interface IGetThemeService
    {
        Task<Theme> Get(DevelopmentInfo developmentInfo);
    }
}

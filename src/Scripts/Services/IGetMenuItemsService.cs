/*
 * Asynchronously gets a single NavigationItem for a given DevelopmentInfo.
 */
using System.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Services
{
    public interface IGetMenuItemsService
    {
        Task<NavigationItem> Get(DevelopmentInfo developmentInfo);
    }
}

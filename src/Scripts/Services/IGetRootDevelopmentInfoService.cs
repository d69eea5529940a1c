/*
 * Asynchronously turns one DevelopmentInfo into a RootDevelopmentInfo through a Task.
 */
using System.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Services
{
    public interface IGetRootDevelopmentInfoService
    {
        Task<RootDevelopmentInfo> Get(DevelopmentInfo developmentInfo);
    }
}

/*
 * An asynchronous e-mail send that takes a recipient, names, an id array and a site-plan flag, and
 * yields a bool.
 */
using System.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Services
{
    public interface ISendEmailService
    {
        Task<bool> SendEmail(DevelopmentInfo developmentInfo, string recipient, string name, string surname, int[] ids, bool isSitePlan);
    }
}

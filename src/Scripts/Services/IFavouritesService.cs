/*
 * Declares asynchronous calls that read, add to, remove from or clear a customer's favourite
 * plots. Each call is keyed by the customer's email and a development registration key, and the
 * three changing calls report their outcome only as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviLor.Scripts.Models.Customer;

namespace BraviLor.Scripts.Services {
    public interface IFavouritesService {
        Task<GetCustomerFavouritesApiResult> GetCustomerFavourites(string email, string registrationKey);
        Task<bool> AddPlotsToFavourites(string email, List<int> plotIds, string registrationKey);
        Task<bool> RemovePlotsFromFavourites(string email, List<int> plotIds, string registrationKey);
        Task<bool> ClearFavourites(string email, string registrationKey);
    }
}

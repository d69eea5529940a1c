/*
 * Holds a customer's name, surname, favourite ids and any error text returned by the API.
 */
using System.Collections.Generic;

namespace BraviLor.Scripts.Models.Customer
{
    public class GetCustomerFavouritesApiResult
    {
        public string Name;
        public string Surname;
        public List<int> Favourites;
        public string Error;
    }
}

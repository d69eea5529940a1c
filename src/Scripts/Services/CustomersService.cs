/*
 * Creates a customer for a development by posting name, surname and email to the create-customer
 * route, with the development's key in the Registration-Key header. The HTTP status is turned into
 * a CreateCustomerApiResult.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Customer;

namespace BraviLor.Scripts.Services {
    public class CustomersService : ICustomerService {
        public async Task<CreateCustomerApiResult> CreateCustomer(string email, string name, string surname,
            string developmentRegistrationKey) {
            var requestUri = AppSettings.ApiUrl + Constants.Routes.CreateCustomer;
            // A fresh client is created per call and disposed at the end, so the key header
            // applies to this request only.
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Registration-Key", developmentRegistrationKey);
            try {
                var payload = new CustomerServicePayload {
                    name = name,
                    surname = surname,
                    eMail = email
                };
                var payloadAsString = JsonConvert.SerializeObject(payload);
                using var result = await httpClient.PostAsync(requestUri,
                    new StringContent(payloadAsString));
                // A non-success status does not throw; the server's response body becomes
                // ErrorMessage and Message stays empty.
                if (!result.IsSuccessStatusCode) {
                    return new CreateCustomerApiResult {
                        IsSuccessful = false,
                        Message = "",
                        ErrorMessage = await result.Content.ReadAsStringAsync()
                    };
                }

                return new CreateCustomerApiResult {
                    IsSuccessful = true,
                    Message = "Customer created",
                    ErrorMessage = ""
                };
            }
            catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Json.NET honours DataMember names, so these fields serialize as "name", "surname" and
        /// "email", with eMail written as "email".
        /// </summary>
        [DataContract]
        private class CustomerServicePayload {
            [DataMember(Name = "name")] public string name;

            [DataMember(Name = "surname")] public string surname;

            [DataMember(Name = "email")] public string eMail;
        }
    }
}

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Customer;

namespace BraviLor.Scripts.Services {

	/// <summary>
	/// Communicates with the api regarding customer favourites.
	/// </summary>
	public class FavouritesService : IFavouritesService {

		/// <summary>
		/// Retrieves customer details and favourites.
		/// </summary>
		/// <param name="email">ID of the customer to retrieve favourites for.</param>
		/// <param name="registrationKey">Registration key of the development.</param>
		public async Task<GetCustomerFavouritesApiResult> GetCustomerFavourites(string email, string registrationKey) {
			// The list starts empty, so a response with an empty favourites array yields an empty
			// list rather than null.
			var apiResult = new GetCustomerFavouritesApiResult();
			apiResult.Favourites = new System.Collections.Generic.List<int>();

			var requestUri = AppSettings.ApiUrl + Constants.Routes.GetCustomerFavourites + "/" + email;
			using var httpClient = new HttpClient();
			httpClient.DefaultRequestHeaders.Add("Registration-Key", registrationKey);
			try {
				// GetStringAsync throws on a non-success status, and the catch rethrows it. Here
				// failures reach the caller as exceptions, not as a false result like the other
				// methods.
				var result = await httpClient.GetStringAsync(requestUri);
				var json = JsonConvert.DeserializeObject<JObject>(result);
				// The response must contain a "customerFavoritePlotIds" array, and each element
				// must convert to int.
				var customerFavorites = json.Value<JArray>("customerFavoritePlotIds");
				foreach (var rootToken in customerFavorites.Children()) {
					apiResult.Favourites.Add(rootToken.Value<int>());
				}

				// These stay null when the response has no such keys.
				apiResult.Name = json.Value<string>("name");
				apiResult.Surname = json.Value<string>("surname");
			}
			catch (Exception) {
				throw;
			}

			return apiResult;
		}


		/// <summary>
		/// Adds plots to a customers Favourites in the API
		/// </summary>
		/// <param name="email">ID of the customer to update.</param>
		/// <param name="plotIds">PlotIds to add.</param>
		/// <param name="registrationKey">Registration key of the development.</param>
		public async Task<bool> AddPlotsToFavourites(string email, System.Collections.Generic.List<int> plotIds, string registrationKey) {
			var requestUri = AppSettings.ApiUrl + Constants.Routes.AddPlotsCustomerFavourites;
			// ToArray runs outside the try, so a null plotIds throws instead of returning false.
			var favouritesPayload = new PlotFavouritesPayload {
				Email = email,
				PlotIds = plotIds.ToArray()
			};
			using var httpClient = new HttpClient();
			httpClient.DefaultRequestHeaders.Add("Registration-Key", registrationKey);

			try {
				var payload = JsonConvert.SerializeObject(favouritesPayload);
				using var result = await httpClient.PostAsync(requestUri, new StringContent(payload, Encoding.UTF8, "application/json"));
				// Only 200 counts as success, so other 2xx codes such as 204 return false. Any
				// exception also returns false, so callers cannot tell a failed request from a
				// rejected one.
				return result.StatusCode == System.Net.HttpStatusCode.OK;
			}
			catch (Exception) {
				return false;
			}
		}


		/// <summary>
		/// Clear <see cref="plotIds"/> from a customers favourites.
		/// </summary>
		/// <param name="email">ID of the customer to update.</param>
		/// <param name="plotIds">PlotIds to remove.</param>
		/// <param name="registrationKey">Registration key of the development.</param>
		/// <returns>The result of the Api call.</returns>
		public async Task<bool> RemovePlotsFromFavourites(string email, System.Collections.Generic.List<int> plotIds, string registrationKey) {
			var requestUri = AppSettings.ApiUrl + Constants.Routes.ClearPlotsFromCustomerFavourites;
			var favouritesPayload = new PlotFavouritesPayload {
				Email = email,
				PlotIds = plotIds.ToArray()
			};
			using var httpClient = new HttpClient();
			httpClient.DefaultRequestHeaders.Add("Registration-Key", registrationKey);

			try {
				var payload = JsonConvert.SerializeObject(favouritesPayload);
				// HttpClient.DeleteAsync takes no content, so a DELETE that carries a JSON body
				// must be sent as an explicit HttpRequestMessage.
				using var request = new HttpRequestMessage {
					Content = new StringContent(payload, Encoding.UTF8, "application/json"),
					Method = HttpMethod.Delete,
					RequestUri = new Uri(requestUri)
				};
				using var result = await httpClient.SendAsync(request);
				return result.StatusCode == System.Net.HttpStatusCode.OK;
			}
			catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Clears all favourites for the specified customer.
		/// </summary>
		/// <param name="email">ID of the customer to clear favourites of.</param>
		/// <param name="registrationKey">Registration key of the development.</param>
		/// <returns>The result of the API.</returns>
		public async Task<bool> ClearFavourites(string email, string registrationKey) {
			// This uses the same route and method as RemovePlotsFromFavourites. Only the payload
			// differs: it carries the email with no plotIds.
			var requestUri = AppSettings.ApiUrl + Constants.Routes.ClearPlotsFromCustomerFavourites;
            var favouritesPayload = new ClearFavouritesPayload {
                Email = email
            };
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Registration-Key", registrationKey);
            
            try {
                var payload = JsonConvert.SerializeObject(favouritesPayload);
                using var request = new HttpRequestMessage {
	                Content = new StringContent(payload, Encoding.UTF8, "application/json"),
	                Method = HttpMethod.Delete,
	                RequestUri = new Uri(requestUri)
                };
                using var result = await httpClient.SendAsync(request);
                return result.StatusCode == System.Net.HttpStatusCode.OK;
            }
            catch (Exception) {
                return false;
            }
    }

		[DataContract]
		private class PlotFavouritesPayload {
			/// <summary>
			/// Json.NET honours DataMember names, so this is sent as "customerEMail".
			/// </summary>
			[DataMember(Name = "customerEMail")] public string Email;

			[DataMember(Name = "plotIds")] public int[] PlotIds;
		}

		[DataContract]
		private class ClearFavouritesPayload {
			[DataMember(Name = "customerEMail")] public string Email;
		}
	}
}

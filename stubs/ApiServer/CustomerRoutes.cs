// Stands in for the API server's v2 customer routes (CustomersService, FavouritesService), where the
// Registration-Key names the development (401 when none), and api/v1/SendEMail (SendEmailService).
// GET _stub/sent-emails is the stand-in's own route, for tests: the e-mails SendEMail accepted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static ApiServer.Reply;

namespace ApiServer
{
    public static class CustomerRoutes
    {
        public static void Map(IEndpointRouteBuilder app, DataStore store, ServerState state)
        {
            // Body {name, surname, email}, sent as text/plain. A bad request carries its message as the body.
            app.MapPost("v2/CreateCustomer", async (HttpContext c) =>
            {
                var development = store.FindByKey(c.Request);
                if (development == null)
                {
                    return NoDevelopment();
                }

                if (!(await ReadJson(c) is JsonObject body))
                {
                    return BadBody();
                }

                var email = TryString(body["email"])?.Trim();
                if (string.IsNullOrEmpty(email) || !IsEmail(email))
                {
                    return Fail(400, string.IsNullOrEmpty(email) ? "An e-mail address is required." : $"'{email}' is not a valid e-mail address.");
                }

                var customer = state.AddCustomer(development.Id, email, TryString(body["name"]), TryString(body["surname"]));
                return customer == null ? Fail(400, $"A customer with the e-mail address {email} already exists.") : Json(CustomerJson(customer));
            });

            app.MapGet("v2/GetCustomerFavourites/{email}", (HttpContext c, string email) =>
            {
                var development = store.FindByKey(c.Request);
                JsonObject result = null;
                if (development == null)
                {
                    return NoDevelopment();
                }

                return state.WithCustomer(development.Id, email, customer => result = CustomerJson(customer)) ? Json(result) : NoCustomer(email);
            });

            // Body {customerEMail, plotIds}: plots of the development.
            app.MapPost("v2/AddPlotsCustomerFavourites", (Func<HttpContext, Task<IResult>>)(c => ChangeFavourites(c, store, state, true)));

            // DELETE with body {customerEMail, plotIds}: removes those plots, or all when there is no plotIds.
            app.MapDelete("v2/ClearPlotsFromCustomerFavourites", (Func<HttpContext, Task<IResult>>)(c => ChangeFavourites(c, store, state, false)));

            // Body {developmentId, plotIds, sitePlanIds, mailType, to, cc, bcc, name, surname}; site plan ids
            // are plot container ids. Refused without a recipient, with nothing to send or with unknown ids.
            app.MapPost("api/v1/SendEMail", async (HttpContext c) =>
            {
                if (!(await ReadJson(c) is JsonObject body) || !TryInt(body["developmentId"], out var developmentId))
                {
                    return BadBody();
                }

                var development = store.Find(developmentId);
                if (development == null || !store.KeyAllows(c.Request, development))
                {
                    return Fail(development == null ? 400 : 401, development == null ? $"There is no development {developmentId}." : "Wrong Registration-Key.");
                }

                var to = Addresses(body["to"]);
                var cc = Addresses(body["cc"]);
                var bcc = Addresses(body["bcc"]);
                var plotIds = body["plotIds"] == null ? new List<int>() : TryIntList(body["plotIds"]);
                var sitePlanIds = body["sitePlanIds"] == null ? new List<int>() : TryIntList(body["sitePlanIds"]);
                if (to == null || cc == null || bcc == null || plotIds == null || sitePlanIds == null)
                {
                    return BadBody();
                }

                if (to.Count == 0 || plotIds.Count + sitePlanIds.Count == 0)
                {
                    return Fail(400, to.Count == 0 ? "At least one recipient is required." : "Nothing to send: no plot or site plan ids.");
                }

                var unknown = plotIds.Except(DevelopmentRoutes.PlotIds(store, development))
                    .Concat(sitePlanIds.Except(DevelopmentRoutes.SitePlanIds(store, development))).ToList();
                if (unknown.Count > 0)
                {
                    return Fail(400, "Unknown plot or site plan ids: " + string.Join(", ", unknown));
                }

                var id = state.RecordEmail(new JsonObject
                {
                    ["developmentId"] = developmentId,
                    ["mailType"] = TryInt(body["mailType"], out var mailType) ? mailType : 0,
                    ["to"] = ToArray(to),
                    ["cc"] = ToArray(cc),
                    ["bcc"] = ToArray(bcc),
                    ["name"] = TryString(body["name"]),
                    ["surname"] = TryString(body["surname"]),
                    ["plotIds"] = ToArray(plotIds),
                    ["sitePlanIds"] = ToArray(sitePlanIds)
                });
                return Json(new JsonObject { ["id"] = id });
            });

            app.MapGet("_stub/sent-emails", () => Json(state.SentEmails()));
        }

        private static async Task<IResult> ChangeFavourites(HttpContext c, DataStore store, ServerState state, bool add)
        {
            var development = store.FindByKey(c.Request);
            if (development == null)
            {
                return NoDevelopment();
            }

            if (!(await ReadJson(c) is JsonObject body))
            {
                return BadBody();
            }

            var email = TryString(body["customerEMail"]);
            List<int> plotIds = null;
            if (add || body["plotIds"] != null)
            {
                plotIds = TryIntList(body["plotIds"]);
                if (plotIds == null || add && plotIds.Count == 0)
                {
                    return Fail(400, "plotIds must be a list of plot ids.");
                }
            }

            var unknown = add ? plotIds.Except(DevelopmentRoutes.PlotIds(store, development)).ToList() : new List<int>();
            if (unknown.Count > 0)
            {
                return Fail(400, "Unknown plot ids: " + string.Join(", ", unknown));
            }

            JsonObject result = null;
            var found = state.WithCustomer(development.Id, email, customer =>
            {
                var favourites = customer.FavouritePlotIds;
                if (add)
                {
                    favourites.AddRange(plotIds.Distinct().Except(favourites).ToList());
                }
                else
                {
                    favourites.RemoveAll(plotId => plotIds == null || plotIds.Contains(plotId));
                }

                result = CustomerJson(customer);
            });
            return found ? Json(result) : NoCustomer(email);
        }

        private static IResult NoDevelopment()
        {
            return Fail(401, "The Registration-Key header names no development.");
        }

        private static IResult NoCustomer(string email)
        {
            return Fail(404, $"There is no customer with the e-mail address '{email}'.");
        }

        private static bool IsEmail(string text)
        {
            var at = text.IndexOf('@');
            return at > 0 && at == text.LastIndexOf('@') && at < text.Length - 1 && !text.Any(char.IsWhiteSpace);
        }

        // The addresses of a list, blanks left out; none for no list; null when it is not a list of addresses.
        private static List<string> Addresses(JsonNode node)
        {
            var list = new List<string>();
            if (node == null)
            {
                return list;
            }

            if (!(node is JsonArray array))
            {
                return null;
            }

            foreach (var item in array)
            {
                var address = item == null ? "" : TryString(item)?.Trim();
                if (address == null || address.Length > 0 && !IsEmail(address))
                {
                    return null;
                }

                if (address.Length > 0)
                {
                    list.Add(address);
                }
            }

            return list;
        }

        private static JsonObject CustomerJson(Customer customer)
        {
            return new JsonObject
            {
                ["id"] = customer.Id,
                ["email"] = customer.Email,
                ["name"] = customer.Name,
                ["surname"] = customer.Surname,
                ["customerFavoritePlotIds"] = ToArray(customer.FavouritePlotIds)
            };
        }
    }
}

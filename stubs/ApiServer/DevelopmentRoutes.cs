// Stands in for the API server's read routes (api/v1/Get...) that the Get*Service classes and
// ApiClient.GetStartupInformation call. Checks: Registration-Key is the development's key or that
// of a group holding it (401); a known development, and no group asked for data (404); the lock
// segment True or False (400). The lock state only tells the client not to cache (lockStatus of the
// start-up information): data is served either way. JSON from the data files, completed as the API's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static ApiServer.Reply;

namespace ApiServer
{
    public static class DevelopmentRoutes
    {
        private const string Lock = "/{ignoreLockState}";

        public static void Map(IEndpointRouteBuilder app, DataStore store)
        {
            MapRoute(app, store, "GetStartupInformation", "", d => StartupInformation(store, d));
            MapRoute(app, store, "GetDevelopmentSettings", Lock, d => store.Load(d, "settings.json"));
            MapRoute(app, store, "GetGalleries", Lock, d => store.Load(d, "galleries.json"));
            MapRoute(app, store, "GetLocalArea", Lock, d => store.Load(d, "local-area.json"));
            MapRoute(app, store, "GetThreeDSitePlan", Lock, d => store.Load(d, "siteplan-3d.json"));
            MapRoute(app, store, "GetGdprInformation", "", d => store.Load(d, "gdpr.json"));
            MapRoute(app, store, "GetPlots", Lock, d => Plots(store, d));
            MapRoute(app, store, "GetPlotsContainer", Lock, d => PlotContainers(store, d));
            MapRoute(app, store, "GetStyle", Lock, d =>
            {
                var style = store.Load(d, "style.json");
                style["id"] = d.Id;
                return style;
            });
            // type: 1 wall, 2 tablet, 4 customer mode (GetMenuItemsService); one menu serves all three.
            MapRoute(app, store, "GetMenuItems", "/{type:int}" + Lock, d =>
            {
                var menu = store.Load(d, "menu.json").AsArray();
                CompleteMenu(menu, null);
                return menu;
            });
            MapRoute(app, store, "GetPlotListingSettings", "", d =>
            {
                var columns = store.Load(d, "plot-listing-settings.json");
                foreach (var column in columns.AsArray().OfType<JsonObject>())
                {
                    column["developmentId"] = d.Id;
                }

                return columns;
            });
        }

        private static void MapRoute(IEndpointRouteBuilder app, DataStore store, string route, string rest, Func<DevelopmentRecord, JsonNode> build)
        {
            app.MapGet("api/v1/" + route + "/{developmentId:int}" + rest, (HttpContext c, int developmentId) =>
            {
                var values = c.Request.RouteValues;
                if (values.TryGetValue("ignoreLockState", out var lockState) && !bool.TryParse((string)lockState, out _))
                {
                    return Fail(400, $"ignoreLockState must be True or False, not '{lockState}'.");
                }

                if (values.TryGetValue("type", out var type) && !new[] { "1", "2", "4" }.Contains((string)type))
                {
                    return Fail(400, $"Unknown menu type {type}.");
                }

                var development = store.Find(developmentId);
                if (development == null)
                {
                    return Fail(404, $"There is no development {developmentId}.");
                }

                if (!store.KeyAllows(c.Request, development))
                {
                    return Fail(401, "The Registration-Key header does not match the development.");
                }

                if (development.IsGroup && route != "GetStartupInformation")
                {
                    return Fail(404, $"{developmentId} is a development group: ask for its developments.");
                }

                try
                {
                    return Json(build(development));
                }
                catch (FileNotFoundException e)
                {
                    return Fail(404, $"Development {developmentId} has no {Path.GetFileName(e.FileName)}.");
                }
            });
        }

        private static void Defaults(JsonObject obj, params string[] names)
        {
            foreach (var name in names)
            {
                obj[name] ??= new JsonArray();
            }
        }

        // A group lists its developments: their development.json (with their keys and lock states).
        private static JsonNode StartupInformation(DataStore store, DevelopmentRecord development)
        {
            var result = new JsonObject
            {
                ["id"] = development.Id,
                ["type"] = development.IsGroup ? "DevelopmentGroup" : "Development",
                ["name"] = development.Name,
                ["registrationKey"] = development.RegistrationKey
            };
            if (!development.IsGroup)
            {
                result["lockStatus"] = development.LockStatus;
                return result;
            }

            result["developmentGroupMap"] = development.Json["developmentGroupMap"]?.DeepClone() ?? new JsonObject();
            result["style"] = development.Json["style"]?.DeepClone() ?? new JsonObject();
            var developments = new JsonArray();
            foreach (var child in store.Coverage(development).Skip(1).Where(d => !d.IsGroup))
            {
                var info = child.Json.DeepClone().AsObject();
                info["lockStatus"] = child.LockStatus;
                info["latitude"] ??= 0;
                info["longitude"] ??= 0;
                info["houseDetails"] ??= new JsonObject();
                info["apartmentDetails"] ??= new JsonObject();
                developments.Add(info);
            }

            result["developments"] = developments;
            return result;
        }

        private static void CompleteMenu(JsonArray items, int? parentId)
        {
            foreach (var item in items.OfType<JsonObject>())
            {
                Defaults(item, "subNodes", "assets", "configurationKeys");
                item["parentId"] = parentId;
                CompleteMenu(item["subNodes"].AsArray(), (int)item["id"]);
            }
        }

        // plots.json keeps the plot types apart; the API embeds its type in each plot.
        public static JsonArray Plots(DataStore store, DevelopmentRecord development)
        {
            var data = store.Load(development, "plots.json");
            var currency = store.HasFile(development, "settings.json") ? (string)store.Load(development, "settings.json")["currency"] : null;
            var types = new Dictionary<int, JsonObject>();
            foreach (var type in (data["plotTypes"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                Defaults(type, "assets", "dimensions");
                type["developmentId"] = development.Id;
                foreach (var dimension in type["dimensions"].AsArray().OfType<JsonObject>())
                {
                    dimension["plotTypeId"] = (int)type["id"];
                }

                types[(int)type["id"]] = type;
            }

            var result = new JsonArray();
            foreach (var plot in (data["plots"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var copy = plot.DeepClone().AsObject();
                copy["plotType"] = types[(int)copy["plotTypeId"]].DeepClone();
                Defaults(copy, "plotSpecificAssets", "plotReferenceAssets", "customFields");
                copy["lightId"] ??= "0";
                copy["currency"] ??= currency;
                copy["helpedToBuyCurrency"] ??= currency;
                result.Add(copy);
            }

            return result;
        }

        // Each region knows its container; a container's plot ids are the plots its regions point at.
        public static JsonArray PlotContainers(DataStore store, DevelopmentRecord development)
        {
            var containers = store.Load(development, "plot-containers.json").AsArray();
            foreach (var container in AllContainers(containers))
            {
                Defaults(container, "interactiveRegions", "plotContainers");
                var plotIds = new JsonArray();
                foreach (var region in container["interactiveRegions"].AsArray().OfType<JsonObject>())
                {
                    region["plotContainerId"] = (int)container["id"];
                    region["isTargetAContainer"] ??= false;
                    if (!(bool)region["isTargetAContainer"])
                    {
                        plotIds.Add((int)region["targetId"]);
                    }
                }

                container["plotIds"] = plotIds;
            }

            return containers;
        }

        private static IEnumerable<JsonObject> AllContainers(JsonArray containers)
        {
            foreach (var container in containers.OfType<JsonObject>())
            {
                yield return container;
                foreach (var child in AllContainers(container["plotContainers"] as JsonArray ?? new JsonArray()))
                {
                    yield return child;
                }
            }
        }

        // The plot ids, or the plot container (site plan) ids, of a development or of a group's developments.
        public static HashSet<int> PlotIds(DataStore store, DevelopmentRecord development)
        {
            return store.Coverage(development).Where(d => store.HasFile(d, "plots.json"))
                .SelectMany(d => Plots(store, d).Select(p => (int)p["id"])).ToHashSet();
        }

        public static HashSet<int> SitePlanIds(DataStore store, DevelopmentRecord development)
        {
            return store.Coverage(development).Where(d => store.HasFile(d, "plot-containers.json"))
                .SelectMany(d => AllContainers(PlotContainers(store, d)).Select(c => (int)c["id"])).ToHashSet();
        }
    }
}

// Stands in for the API server's AssetsApi, called by ApiClient while caching: authenticate (body
// {DevelopmentId, KeyString}; sets the session cookie, covering the development and a group's
// developments), get-sizes/{id} (file names in, {name: bytes} out for the files it has) and {file}.
// Without a session covering the development, get-sizes and {file} answer 401, so the client's
// first get-sizes is refused and it authenticates.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using static ApiServer.Reply;

namespace ApiServer
{
    public static class AssetRoutes
    {
        public const string SessionCookie = "AssetsApiSession";

        private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        public static void Map(IEndpointRouteBuilder app, DataStore store, ServerState state)
        {
            app.MapPost("AssetsApi/authenticate", async (HttpContext c) =>
            {
                if (!(await ReadJson(c) is JsonObject body))
                {
                    return BadBody();
                }

                var development = TryInt(body["DevelopmentId"], out var id) ? store.Find(id) : null;
                var key = TryString(body["KeyString"]);
                if (development == null || string.IsNullOrEmpty(key) || key != development.RegistrationKey)
                {
                    return Fail(401, "Unknown development or wrong key.");
                }

                var covered = store.Coverage(development).Select(d => d.Id).ToList();
                var token = state.OpenSession(covered);
                c.Response.Cookies.Append(SessionCookie, token, new CookieOptions { HttpOnly = true, Path = "/", SameSite = SameSiteMode.Lax });
                return Json(new JsonObject { ["authenticated"] = true, ["developmentIds"] = ToArray(covered) });
            });

            app.MapPost("AssetsApi/get-sizes/{developmentId:int}", async (HttpContext c, int developmentId) =>
            {
                var session = state.Session(c.Request.Cookies[SessionCookie]);
                var development = store.Find(developmentId);
                if (session == null || !session.Contains(developmentId) || development == null)
                {
                    return Fail(401, "Authenticate first.");
                }

                if (!(await ReadJson(c) is JsonArray names) || names.Any(n => TryString(n) == null))
                {
                    return Fail(400, "Expected a JSON list of file names.");
                }

                var sizes = new JsonObject();
                foreach (var name in names.Select(TryString).Distinct())
                {
                    var path = store.FindAsset(store.Coverage(development), name);
                    if (path != null)
                    {
                        sizes[name] = new FileInfo(path).Length;
                    }
                }

                return Json(sizes);
            });

            app.MapGet("AssetsApi/{file}", (HttpContext c, string file) =>
            {
                var session = state.Session(c.Request.Cookies[SessionCookie]);
                if (session == null)
                {
                    return Fail(401, "Authenticate first.");
                }

                var path = store.FindAsset(session.Select(store.Find).Where(d => d != null), file);
                if (path == null)
                {
                    return Fail(404, $"No asset named '{file}'.");
                }

                return Results.File(path, ContentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream");
            });
        }
    }
}

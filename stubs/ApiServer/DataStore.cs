// Stands in for the API server's database and asset storage: the data folder, read on each request.
// "{assets}" in a data file becomes the AssetsApi URL (http://127.0.0.1:PORT/AssetsApi/); each asset
// entry (fileUrl, sitePlanUri) gets its file's real size (fileSize, sitePlanSize).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    public sealed class DevelopmentRecord
    {
        public int Id { get; set; }
        public bool IsGroup { get; set; }
        public string Name { get; set; }
        public string RegistrationKey { get; set; }
        public int LockStatus { get; set; }
        public List<int> DevelopmentIds { get; set; }
        public JsonObject Json { get; set; }
        public string Folder { get; set; }
    }

    public sealed class DataStore
    {
        private readonly string _developments;

        public DataStore(string root)
        {
            _developments = Path.Combine(Path.GetFullPath(root), "developments");
        }

        public string BaseUrl { get; set; } = "http://127.0.0.1/";

        public DevelopmentRecord Find(int id)
        {
            var folder = Path.Combine(_developments, id.ToString());
            if (!File.Exists(Path.Combine(folder, "development.json")))
            {
                return null;
            }

            var json = ReadNode(Path.Combine(folder, "development.json")).AsObject();
            return new DevelopmentRecord
            {
                Id = id,
                IsGroup = (string)json["type"] == "DevelopmentGroup",
                Name = (string)json["name"],
                RegistrationKey = (string)json["registrationKey"],
                LockStatus = (int?)json["lockStatus"] ?? 0,
                DevelopmentIds = (json["developments"] as JsonArray ?? new JsonArray()).Select(n => (int)n).ToList(),
                Json = json,
                Folder = folder
            };
        }

        public IEnumerable<DevelopmentRecord> All()
        {
            return Directory.GetDirectories(_developments).Select(Path.GetFileName).Order()
                .Select(name => int.TryParse(name, out var id) ? Find(id) : null).Where(d => d != null);
        }

        // The development and, for a group, the developments it holds.
        public List<DevelopmentRecord> Coverage(DevelopmentRecord development)
        {
            return new[] { development }.Concat(development.DevelopmentIds.Select(Find).Where(d => d != null)).ToList();
        }

        // The key the Registration-Key header carries: a header holding two keys matches no development.
        private static string RequestKey(HttpRequest request)
        {
            return request.Headers["Registration-Key"].ToString();
        }

        // The development's own key, or the key of a group holding it.
        public bool KeyAllows(HttpRequest request, DevelopmentRecord development)
        {
            var key = RequestKey(request);
            return All().Where(d => d.Id == development.Id || d.IsGroup && d.DevelopmentIds.Contains(development.Id))
                .Any(d => !string.IsNullOrEmpty(d.RegistrationKey) && d.RegistrationKey == key);
        }

        // The development (or group) whose key the request carries.
        public DevelopmentRecord FindByKey(HttpRequest request)
        {
            var key = RequestKey(request);
            return All().FirstOrDefault(d => !string.IsNullOrEmpty(d.RegistrationKey) && d.RegistrationKey == key);
        }

        public bool HasFile(DevelopmentRecord development, string fileName)
        {
            return File.Exists(Path.Combine(development.Folder, fileName));
        }

        public JsonNode Load(DevelopmentRecord development, string fileName)
        {
            var node = ReadNode(Path.Combine(development.Folder, fileName));
            FillAssetSizes(node, Coverage(development));
            return node;
        }

        // A plain file name in the assets folder of one of the developments, or null.
        public string FindAsset(IEnumerable<DevelopmentRecord> developments, string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || fileName != Path.GetFileName(fileName) || fileName.StartsWith('.'))
            {
                return null;
            }

            return developments.Select(d => Path.Combine(d.Folder, "assets", fileName)).FirstOrDefault(File.Exists);
        }

        private JsonNode ReadNode(string path)
        {
            return JsonNode.Parse(File.ReadAllText(path).Replace("{assets}", BaseUrl + "AssetsApi/"));
        }

        private void FillAssetSizes(JsonNode node, List<DevelopmentRecord> developments)
        {
            var children = node is JsonObject obj ? obj.Select(p => p.Value).ToList() : (node as JsonArray)?.ToList();
            if (node is JsonObject asset)
            {
                foreach (var (urlName, sizeName) in new[] { ("fileUrl", "fileSize"), ("sitePlanUri", "sitePlanSize") })
                {
                    var path = asset[urlName] is JsonValue url && url.TryGetValue<string>(out var text) ? FindAsset(developments, Path.GetFileName(text)) : null;
                    if (path != null)
                    {
                        asset[sizeName] = new FileInfo(path).Length;
                    }
                }
            }

            children?.ForEach(child => FillAssetSizes(child, developments));
        }
    }
}

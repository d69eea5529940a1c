// Stands in for the API server's common request and response handling: plain-text errors, JSON
// replies, and a JSON body (JSON or text/plain, names matched whatever their case) read safely.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    public static class Reply
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static IResult Fail(int statusCode, string message)
        {
            return Results.Text(message, "text/plain; charset=utf-8", null, statusCode);
        }

        public static IResult Json(JsonNode node)
        {
            return Results.Text(node?.ToJsonString(JsonOptions) ?? "null", "application/json; charset=utf-8");
        }

        public static IResult BadBody()
        {
            return Fail(400, "The request body is not the JSON expected.");
        }

        public static async Task<JsonNode> ReadJson(HttpContext context)
        {
            using var reader = new StreamReader(context.Request.Body);
            var text = await reader.ReadToEndAsync();
            try
            {
                return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static bool TryInt(JsonNode node, out int value)
        {
            value = 0;
            return node is JsonValue v && v.GetValueKind() == JsonValueKind.Number && v.TryGetValue(out value);
        }

        public static string TryString(JsonNode node)
        {
            return node is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
        }

        // Null unless the node is a list of integers.
        public static List<int> TryIntList(JsonNode node)
        {
            var list = new List<int>();
            if (!(node is JsonArray array))
            {
                return null;
            }

            foreach (var item in array)
            {
                if (!TryInt(item, out var value))
                {
                    return null;
                }

                list.Add(value);
            }

            return list;
        }

        public static JsonArray ToArray<T>(IEnumerable<T> items)
        {
            var array = new JsonArray();
            foreach (var item in items)
            {
                array.Add(JsonValue.Create(item));
            }

            return array;
        }
    }
}

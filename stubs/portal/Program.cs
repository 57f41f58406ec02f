// A stand-in for an IPTV portal: the player API from portal.json, media files from media/.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using PortalStandIn;

using var server = new PortalServer(int.Parse(args[0]), AppContext.BaseDirectory);
Console.WriteLine($"http://127.0.0.1:{args[0]}/");
if (Console.ReadLine() == null)
{
    await Task.Delay(-1);
}

namespace PortalStandIn
{
    public sealed class PortalServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _folder;
        private readonly JsonNode _data;

        public PortalServer(int port, string folder)
        {
            _folder = folder;
            _data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "portal.json")))!;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Loop);
        }

        public void Dispose() => _listener.Close();

        private async Task Loop()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            using var response = context.Response;
            var query = context.Request.QueryString;
            var user = _data["user_info"]!;
            bool Valid(string? name, string? password) => name == (string?)user["username"] && password == (string?)user["password"];
            if (context.Request.Url!.AbsolutePath.Split('/') is ["", "live" or "movie" or "series", var name, var password, var file])
            {
                var path = Path.Combine(_folder, "media", file);
                if (!Valid(name, password) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }

                using var stream = File.OpenRead(path);
                stream.CopyTo(response.OutputStream);
                return;
            }

            var action = query["action"] ?? "";
            var node = action.StartsWith("get_") ? _data[action] : null;
            node = node is JsonObject map ? map[query["series_id"] ?? query["stream_id"] ?? ""] : node;
            var answer = !Valid(query["username"], query["password"]) ? JsonNode.Parse("{\"user_info\":{\"auth\":0}}")!
                : action == "" ? new JsonObject { ["user_info"] = user.DeepClone() }
                : action == "get_short_epg" ? new JsonObject { ["epg_listings"] = node?.DeepClone() ?? new JsonArray() }
                : node?.DeepClone() ?? new JsonArray();
            if (answer is JsonArray list && query["category_id"] is { } category)
            {
                list.RemoveAll(s => s!["category_id"]!.ToString() != category);
            }

            foreach (var listing in (answer as JsonObject)?["epg_listings"]?.AsArray() ?? [])
            {
                listing!["title"] = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)listing["title"]!));
            }

            response.OutputStream.Write(Encoding.UTF8.GetBytes(answer.ToJsonString()));
        }
    }
}

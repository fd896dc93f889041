// Replacement for the video portal's server, not the real one: the calls that src/ makes, served
// from a catalogue file (the last argument) with its photos and videos beside it; state in memory.
// Start: dotnet run --project stubs/VideoPortalServer -- --urls http://127.0.0.1:5080 stubs/VideoPortalServer/sample/catalog.json
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

PortalServer.Create(args).Run();

public static class PortalServer
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();

        string catalogPath = Path.GetFullPath(args[^1]), folder = Path.GetDirectoryName(catalogPath);
        var catalog = JsonNode.Parse(File.ReadAllText(catalogPath));
        var videos = catalog["videos"].AsArray().Select(v => v.AsObject()).ToList();
        var collections = catalog["collections"].AsArray().Select(c => c.AsObject()).ToList();
        var library = catalog["library"].AsArray().Select(id => (int)id).ToHashSet();
        var pairs = new HashSet<(string code, string serial)>();
        var keys = new Dictionary<string, string>();
        object state = new();

        bool Known(string token)
        {
            lock (state) return token != null && keys.ContainsKey(token);
        }

        JsonObject Find(string id) => videos.FirstOrDefault(v => v["id"].ToString() == id);

        // A video of the user's library is purchased ("1"); any other keeps its status.
        JsonObject Shown(JsonObject video)
        {
            var copy = video.DeepClone().AsObject();
            lock (state)
                if (library.Contains((int)video["id"])) copy["purchase_status"] = "1";
            return copy;
        }

        IResult List(IEnumerable<JsonObject> list, string sort)
        {
            list = sort switch
            {
                "DATE" => list.OrderBy(v => (string)v["created_at"], StringComparer.Ordinal),
                "DATE_DESC" => list.OrderByDescending(v => (string)v["created_at"], StringComparer.Ordinal),
                "NAME" => list.OrderBy(v => (string)v["title"], StringComparer.Ordinal),
                "NAME_DESC" => list.OrderByDescending(v => (string)v["title"], StringComparer.Ordinal),
                "PRICE" => list.OrderBy(v => decimal.Parse((string)v["price"], CultureInfo.InvariantCulture)),
                "PRICE_DESC" => list.OrderByDescending(v => decimal.Parse((string)v["price"], CultureInfo.InvariantCulture)),
                _ => list,
            };
            return Results.Json(new JsonArray(list.Select(v => (JsonNode)Shown(v)).ToArray()));
        }

        string VideoFile(string id, string hq) => Find(id) is { } video ? Path.Combine(folder, (string)video[hq == "true" ? "video_hq" : "video"]) : null;

        var api = app.MapGroup("/api");

        api.MapPost("auth_devices/store", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (state) pairs.Add((form["code"], form["serial_number"]));
            return Results.Ok();
        });

        api.MapPost("auth_devices/get_api_key", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var result = new JsonArray();
            lock (state)
                if (pairs.Contains((form["code"], form["serial_number"])))
                {
                    string key = Guid.NewGuid().ToString("N");
                    keys[key] = form["serial_number"];
                    result.Add(new JsonObject { ["api_key"] = key });
                }
            return Results.Json(result);
        });

        api.MapPost("auth_devices/check_api_key", async (HttpRequest request) =>
            Known((await request.ReadFormAsync())["api_key"]) ? Results.Ok() : Results.Unauthorized());

        api.MapGet("video_list", (string token, int type, string sort) =>
        {
            if (!Known(token)) return Results.Unauthorized();
            lock (state)
                return List(videos.Where(v => type == 0 || (type == 3 ? library.Contains((int)v["id"]) : (int)v["type"] == type)).ToList(), sort);
        });

        api.MapGet("get_collections", (string token) =>
        {
            if (!Known(token)) return Results.Unauthorized();
            return Results.Json(new JsonArray(collections.Select(c => (JsonNode)new JsonObject
            {
                ["id"] = (int)c["id"],
                ["title"] = (string)c["title"],
                ["created_at"] = (string)c["created_at"],
                ["updated_at"] = (string)c["updated_at"],
                ["video_count"] = c["videos"].AsArray().Count,
                ["user_count"] = (int)c["user_count"],
            }).ToArray()));
        });

        api.MapGet("get_collection_videos", (string token, int collection_id, string sort) =>
        {
            if (!Known(token)) return Results.Unauthorized();
            var ids = collections.FirstOrDefault(c => (int)c["id"] == collection_id)?["videos"].AsArray().Select(id => (int)id).ToList() ?? new();
            return List(videos.Where(v => ids.Contains((int)v["id"])), sort);
        });

        api.MapGet("get_video", (string token, string id) =>
        {
            if (!Known(token)) return Results.Unauthorized();
            return Find(id) is { } video ? Results.Json(new JsonArray(Shown(video))) : Results.NotFound();
        });

        // A video that needs a rental for this user is refused: nothing here rents or unlocks.
        api.MapPost("add_and_play/{id}", async (HttpRequest request, string id) =>
        {
            if (!Known((await request.ReadFormAsync())["token"])) return Results.Unauthorized();
            if (Find(id) is not { } video) return Results.NotFound();
            if ((int)video["type"] == 1 && (int)video["user_type"] == 3 && (int)video["is_unlocked"] == 0)
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            lock (state) library.Add((int)video["id"]);
            return Results.Ok();
        });

        api.MapPost("remove_video_from_library", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Known(form["token"])) return Results.Unauthorized();
            lock (state) library.Remove(int.Parse(form["video_id"]));
            return Results.Ok();
        });

        api.MapGet("change_video_status", (string token, int type, string id) =>
        {
            if (!Known(token)) return Results.Unauthorized();
            Console.WriteLine($"server: video {id} status {type}");
            return Results.Ok();
        });

        api.MapPost("track_video_view", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Known(form["token"])) return Results.Unauthorized();
            Console.WriteLine($"server: video {form["video_id"]} viewed");
            return Results.Ok();
        });

        api.MapPost("device_remove", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (!Known(form["token"])) return Results.Unauthorized();
            lock (state) keys.Remove(form["token"]);
            return Results.Ok();
        });

        api.MapGet("get_video_url", (string token, string video, string hq) =>
        {
            if (!Known(token)) return Results.Unauthorized();
            string path = VideoFile(video, hq);
            return File.Exists(path) ? Results.File(path, "video/mp4") : Results.NotFound();
        });

        api.MapGet("get_video_size", (string video, string hq) =>
        {
            string path = VideoFile(video, hq);
            return File.Exists(path) ? Results.Text(new FileInfo(path).Length.ToString()) : Results.NotFound();
        });

        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(folder, "photos")), RequestPath = "/photos" });
        return app;
    }
}

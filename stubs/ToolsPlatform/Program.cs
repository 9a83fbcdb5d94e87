// ToolsPlatform stand-in: a small replacement of the ToolsPlatform web APIs (sign-in, projects, content,
// engagement, update manifest) so the product runs here. It works on data held in memory, seeded from
// seed.json beside it, and listens on 127.0.0.1 only, on port 5080 (the port CommonApp/appsettings.json
// names) unless started with `--port N`.
// Paths: /auth/{authorize,token,refresh}; /projects, /attachments, /files/{fileId}/attachments,
// /code-elements, /code-element/{id}; /content/{nodes,search}; /tracks; /manifest.json.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!;
JsonObject[] Seeded(string key) => seed[key]!.AsArray().Select(n => n!.AsObject()).ToArray();
var projects = Seeded("projects");
var codeElements = Seeded("codeElements");
var nodes = Seeded("nodes");
var userId = (string)seed["user"]!["id"]!;
var attachments = new Dictionary<string, JsonObject>(); // by file id
var tracks = new JsonArray();
var codes = new Dictionary<string, string>();    // one-time code -> client id
var sessions = new Dictionary<string, string>(); // tools session id -> client id
var tokens = new Dictionary<string, long>();     // access token -> expiry (Unix seconds)

string NewId() => Guid.NewGuid().ToString("N");
long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
JsonArray Copy(IEnumerable<JsonNode> items) => new(items.Select(i => i.DeepClone()).ToArray());
JsonObject? Find(IEnumerable<JsonObject> items, string? id) => items.FirstOrDefault(i => (string?)i["id"] == id);
string[] Ancestry(JsonObject n) => n["ancestry"]?.AsArray().Select(a => (string)a!).ToArray() ?? [];
JsonObject Issue(string session)
{
    var token = NewId();
    tokens[token] = Now() + 3600;
    return new JsonObject { ["authInfo"] = new JsonObject {
        ["accessToken"] = token, ["expiresAt"] = tokens[token], ["userId"] = userId, ["sytarexToolsSessionId"] = session } };
}

// One request at a time: the handlers share the in-memory data.
var one = new SemaphoreSlim(1);
var open = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
{
    await one.WaitAsync();
    try { return await next(ctx); } finally { one.Release(); }
});
// Every API call but sign-in, tracks and the manifest needs the bearer token of an issued, unexpired token.
var api = open.MapGroup("").AddEndpointFilter(async (ctx, next) =>
{
    var header = ctx.HttpContext.Request.Headers.Authorization.ToString();
    var known = header.StartsWith("Bearer ") && tokens.TryGetValue(header[7..], out var expiresAt) && expiresAt > Now();
    return known ? await next(ctx) : Results.Unauthorized();
});

// Sign-in: a plain stand-in of the sign-in page, which signs in the seeded user at once.
open.MapGet("/auth/authorize", (string redirect_uri, string client_id, string response_type, string? state) =>
{
    if (response_type != "code") return Results.BadRequest();
    var code = NewId();
    codes[code] = client_id;
    return Results.Redirect($"{redirect_uri}?code={code}&state={Uri.EscapeDataString(state ?? "")}");
});
open.MapGet("/auth/token", (string code, string clientId) =>
{
    if (!codes.Remove(code, out var client) || client != clientId) return Results.Unauthorized();
    var session = NewId();
    sessions[session] = clientId;
    return Results.Json(Issue(session));
});
open.MapGet("/auth/refresh", (string clientId, string sytarexToolsSessionId) =>
    sessions.TryGetValue(sytarexToolsSessionId, out var client) && client == clientId
        ? Results.Json(Issue(sytarexToolsSessionId)) : Results.Unauthorized());

// Projects, attachments (one per file) and code elements.
api.MapGet("/projects", () => new JsonObject { ["items"] = Copy(projects), ["next"] = null });
api.MapGet("/projects/{id}", (string id) =>
    Find(projects, id) is { } p ? Results.Json(new JsonObject { ["project"] = p.DeepClone() }) : Results.NotFound());
api.MapPost("/attachments", (JsonObject body) =>
{
    var projectId = (string?)body["projectId"];
    var fileId = (string?)body["fileId"];
    if (Find(projects, projectId) == null || string.IsNullOrEmpty(fileId)) return Results.NotFound();
    var attachment = attachments[fileId] = new JsonObject {
        ["id"] = NewId(), ["projectId"] = projectId, ["fileId"] = fileId,
        ["createdAt"] = DateTime.UtcNow.ToString("o"), ["createdBy"] = userId };
    return Results.Json(new JsonObject { ["attachment"] = attachment.DeepClone() });
});
api.MapGet("/files/{fileId}/attachments", (string fileId) =>
    new JsonObject { ["attachment"] = attachments.GetValueOrDefault(fileId)?.DeepClone() });
api.MapDelete("/files/{fileId}/attachments", (string fileId) => { attachments.Remove(fileId); return Results.NoContent(); });
api.MapGet("/code-elements", (string projectId, string? searchText, string? codeDiscipline) =>
    new JsonObject { ["items"] = Copy(codeElements.Where(e => (string?)e["projectId"] == projectId
        && (codeDiscipline is null or "All" || string.Equals((string?)e["discipline"], codeDiscipline, StringComparison.OrdinalIgnoreCase))
        && (string.IsNullOrEmpty(searchText)
            || $"{e["title"]} {e["content"]?["content"]} {e["content"]?["text"]}".Contains(searchText, StringComparison.OrdinalIgnoreCase)))) });
api.MapGet("/code-element/{id}", (string id) => Find(codeElements, id) is { } e ? Results.Json(e.DeepClone()) : Results.NotFound());

// Content tree: a node's ancestry lists its ancestors' unique ids, root first; roots have none.
api.MapGet("/content/nodes", () => new JsonObject { ["items"] = Copy(nodes.Where(n => Ancestry(n).Length == 0)) });
api.MapGet("/content/nodes/{root}/{parent?}", (string root, string? parent) =>
    new JsonObject { ["items"] = Copy(nodes.Where(n => Ancestry(n) is { Length: > 0 } a
        && a[0] == root && a[^1] == (string.IsNullOrEmpty(parent) ? root : parent))) });
api.MapGet("/content/search", (string phrase, string? rootNodeUniqueIds) =>
{
    var roots = rootNodeUniqueIds?.Split(',', StringSplitOptions.RemoveEmptyEntries);
    var words = phrase.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var hits = nodes.Where(n => roots == null || roots.Contains(Ancestry(n).FirstOrDefault() ?? (string?)n["uniqueId"]))
        .Select(n => (n, matched: words.Where(w => $"{n["title"]} {n["cleanedContent"]} {n["keywords"]?.ToJsonString()}"
            .Contains(w, StringComparison.OrdinalIgnoreCase)).ToArray()))
        .Where(h => h.matched.Length > 0).OrderByDescending(h => h.matched.Length)
        .Select(h => (JsonNode)new JsonObject {
            ["data"] = h.n.DeepClone(), ["text_match"] = h.matched.Length,
            ["highlights"] = new JsonArray(new JsonObject { ["field"] = "cleanedContent",
                ["snippet"] = h.n["cleanedContent"]?.DeepClone(), ["matched_tokens"] = new JsonArray(h.matched.Select(m => (JsonNode)m).ToArray()) }) })
        .ToArray();
    return new JsonObject { ["hits"] = new JsonArray(hits), ["pagination"] = new JsonObject { ["page"] = 1, ["total"] = hits.Length } };
});

// Engagement tracks arrive without a token (the engagement client sends none); GET lists what arrived.
open.MapPost("/tracks", (JsonObject body) =>
{
    foreach (var track in body["tracks"]?.AsArray() ?? []) tracks.Add(track?.DeepClone());
    return Results.Ok();
});
open.MapGet("/tracks", () => new JsonObject { ["tracks"] = tracks.DeepClone() });

// Update manifest: edit its timeStamp in seed.json to be newer than the build's to offer an update.
open.MapGet("/manifest.json", () => seed["manifest"]!.DeepClone());

app.Run($"http://127.0.0.1:{builder.Configuration["port"] ?? "5080"}");

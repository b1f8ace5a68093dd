// Stand-in: replaces the next CMS the back end publishes to (PublishSyncClient, ProdManager,
// RollbackManager, PublishFileTransfer) and the previous server it downloads files from
// (FileDownloader).
using System.Text;
using System.Text.Json;

namespace Dashboard.Backend.StandIn;

internal static class NextCmsEndpoints
{
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    private sealed class LoginBody
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public static void MapNextCms(this WebApplication app)
    {
        app.MapPost("/auth/sync-login", Login);
        app.MapPost("/publish/missingfiles", MissingFiles);
        app.MapPost("/publish/syncfilecontent", SyncFileContent);
        app.MapPost("/publish/{kind}", (string kind, HttpRequest request, StandInStore store) => Keep(kind, request, store));
        app.MapGet("/publish/{kind}", ListReceived);
        app.MapGet("/uploads/{**path}", ServeFile);
        // Any other POST (ProdManager.HttpPostClient posts to an absolute URL of the caller's).
        app.MapPost("/{**path}", (string path, HttpRequest request, StandInStore store) => Keep(path, request, store));
    }

    // {username, password, hardwareId} (PublishSyncClient) or {username, password, remember} (ProdManager).
    private static async Task<IResult> Login(HttpRequest request, StandInStore store, StandInSettings settings)
    {
        LoginBody body = null;
        try { body = await JsonSerializer.DeserializeAsync<LoginBody>(request.Body, Web); }
        catch (JsonException) { }

        if (body != null && body.Username == settings.NextCmsUsername && body.Password == settings.NextCmsPassword)
            return Results.Json(new { status = true, error = (string)null, data = new { token = store.IssueToken() } });

        return Results.Json(new { status = false, error = "Invalid username or password.", data = (object)null },
            statusCode: StatusCodes.Status401Unauthorized);
    }

    private static async Task<IResult> Keep(string kind, HttpRequest request, StandInStore store)
    {
        if (!HasToken(request, store)) return Unauthorized();

        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        var body = await reader.ReadToEndAsync();
        if (!IsJson(body))
            return Results.Json(new { status = false, error = "The body is not JSON." }, statusCode: StatusCodes.Status400BadRequest);

        store.AddReceived(kind, body);
        return Results.Json(new { status = true, error = (string)null });
    }

    private static IResult ListReceived(string kind, HttpRequest request, StandInStore store)
    {
        if (!HasToken(request, store)) return Unauthorized();
        return Results.Text("[" + string.Join(",", store.Received(kind)) + "]", "application/json", Encoding.UTF8);
    }

    // A JSON array of links; answers the ones it does not hold.
    private static async Task<IResult> MissingFiles(HttpRequest request, StandInStore store)
    {
        if (!HasToken(request, store)) return Unauthorized();

        List<string> links = null;
        try { links = await JsonSerializer.DeserializeAsync<List<string>>(request.Body, Web); }
        catch (JsonException) { }
        if (links == null)
            return Results.Json(new { status = false, error = "The body is not a JSON array of links.", data = (object)null },
                statusCode: StatusCodes.Status400BadRequest);

        var missing = links.Where(link => !store.HoldsFile(link)).ToList();
        return Results.Json(new { status = true, error = (string)null, data = missing });
    }

    // Multipart "file" (the bytes) and "path" (the original link); held under StandInStore.FileKey(path).
    private static async Task<IResult> SyncFileContent(HttpRequest request, StandInStore store)
    {
        if (!HasToken(request, store)) return Unauthorized();
        if (!request.HasFormContentType) return BadUpload("Expected a multipart form with 'file' and 'path'.");

        var form = await request.ReadFormAsync();
        var file = form.Files[FormFile];
        var path = form[FormPath].ToString();
        if (file == null || string.IsNullOrWhiteSpace(path)) return BadUpload("Expected a multipart form with 'file' and 'path'.");

        var key = StandInStore.FileKey(path);
        if (key.Length == 0 || key.EndsWith('/')) return BadUpload("The file path is empty.");

        using var bytes = new MemoryStream();
        await file.CopyToAsync(bytes);
        store.PutFile(path, bytes.ToArray());
        return Results.Json(new { status = true, error = (string)null });
    }

    // FileDownloader fetches {prevServerUrl}{link}, and links look like "uploads/1/2/a.jpg".
    private static IResult ServeFile(string path, StandInStore store)
    {
        return store.TryGetFile("uploads/" + path, out var bytes)
            ? Results.Bytes(bytes, "application/octet-stream")
            : Results.NotFound();
    }

    private const string FormFile = "file";
    private const string FormPath = "path";

    private static bool HasToken(HttpRequest request, StandInStore store)
    {
        const string prefix = "Bearer ";
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            && store.IsTokenValid(header.Substring(prefix.Length).Trim());
    }

    private static IResult Unauthorized() =>
        Results.Json(new { status = false, error = "A Bearer token from /auth/sync-login is required." },
            statusCode: StatusCodes.Status401Unauthorized);

    private static IResult BadUpload(string error) =>
        Results.Json(new { status = false, error }, statusCode: StatusCodes.Status400BadRequest);

    private static bool IsJson(string text)
    {
        try
        {
            using var _ = JsonDocument.Parse(text);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}

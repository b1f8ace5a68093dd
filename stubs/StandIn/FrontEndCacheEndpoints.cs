// Stand-in: replaces the front-end sites' cache endpoints that CacheInvalidationService calls
// (BaseConfig:CacheClearUrl and BaseConfig:CacheClearFEUrl), including the Basic-auth retry of
// BasicAuthHelper.
using System.Text;

namespace Dashboard.Backend.StandIn;

internal static class FrontEndCacheEndpoints
{
    public const string ClearPagePath = "/cache/clear-page-cache";
    public const string ClearAllPath = "/cache/clear";
    public const string FeClearPath = "/api/clear-cache";

    public static void MapFrontEndCache(this WebApplication app)
    {
        app.MapGet(ClearPagePath, (HttpRequest request, StandInStore store, StandInSettings settings) =>
            ClearByToken(ClearPagePath, request.Query["url"].ToString(), request, store, settings));

        app.MapGet(ClearAllPath, (HttpRequest request, StandInStore store, StandInSettings settings) =>
            ClearByToken(ClearAllPath, null, request, store, settings));

        app.MapPost(FeClearPath, (HttpRequest request, StandInStore store, StandInSettings settings) =>
        {
            if (request.Query["secret"].ToString() != settings.FeCacheSecret)
                return Results.Json(new { status = false, error = "Invalid secret." }, statusCode: StatusCodes.Status401Unauthorized);

            store.AddCacheClear(new CacheClear(FeClearPath, request.Query["type"].ToString(), "secret"));
            return Results.Json(new { status = true });
        });
    }

    // The token in the query, or (on the retry) the configured Basic credentials.
    private static IResult ClearByToken(string path, string target, HttpRequest request, StandInStore store, StandInSettings settings)
    {
        string auth = null;
        if (request.Query["token"].ToString() == settings.CacheToken) auth = "token";
        else if (HasBasic(request, settings)) auth = "basic";

        if (auth == null)
        {
            request.HttpContext.Response.Headers.WWWAuthenticate = "Basic realm=\"cache\"";
            return Results.Json(new { status = false, error = "Invalid token." }, statusCode: StatusCodes.Status401Unauthorized);
        }

        store.AddCacheClear(new CacheClear(path, target, auth));
        return Results.Json(new { status = true });
    }

    private static bool HasBasic(HttpRequest request, StandInSettings settings)
    {
        const string prefix = "Basic ";
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
        try
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(prefix.Length).Trim()));
            var colon = pair.IndexOf(':');
            return colon >= 0
                && pair.Substring(0, colon) == settings.CacheBasicUsername
                && pair.Substring(colon + 1) == settings.CacheBasicPassword;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}

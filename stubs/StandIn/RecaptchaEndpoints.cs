// Stand-in: replaces Google's reCAPTCHA siteverify endpoint that CaptchaManager posts to (its
// GoogleCaptcha:VerifyUrl setting points here).
namespace Dashboard.Backend.StandIn;

internal static class RecaptchaEndpoints
{
    public static void MapRecaptcha(this WebApplication app)
    {
        // Form fields "secret" and "response"; reply fields as GoogleCaptchaResponse maps them.
        app.MapPost("/recaptcha/api/siteverify", async (HttpRequest request, StandInSettings settings) =>
        {
            string secret = "", response = "";
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                secret = form["secret"].ToString();
                response = form["response"].ToString();
            }

            if (secret != settings.CaptchaSecret) return Failure("invalid-input-secret");
            if (string.IsNullOrEmpty(response)) return Failure("missing-input-response");
            return Results.Json(new Dictionary<string, object> { ["success"] = true });
        });
    }

    private static IResult Failure(string code) =>
        Results.Json(new Dictionary<string, object> { ["success"] = false, ["error-codes"] = new[] { code } });
}

// Stand-in: builds the app that replaces the back end's outside servers on 127.0.0.1: the next
// CMS and the previous server's files, the front-end cache endpoints, reCAPTCHA siteverify, SMTP.
namespace Dashboard.Backend.StandIn;

public static class StandInHost
{
    /// <summary>
    /// Builds the app without running it. Settings come from StandIn/appsettings.json beside the
    /// assembly, then environment variables, then args (e.g. "--urls", "http://127.0.0.1:0",
    /// "--StandIn:Smtp:Port=0"). After StartAsync, app.Urls holds the bound address and
    /// app.Services the StandInStore.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var contentRoot = Path.Combine(AppContext.BaseDirectory, "StandIn");
        if (!Directory.Exists(contentRoot))
            throw new InvalidOperationException($"Stand-in settings folder not found: {contentRoot}");

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = contentRoot,
            ApplicationName = typeof(StandInHost).Assembly.GetName().Name
        });

        builder.Services.AddSingleton(StandInSettings.From(builder.Configuration));
        builder.Services.AddSingleton<StandInStore>();
        builder.Services.AddHostedService<SmtpStandIn>();

        var app = builder.Build();
        app.MapNextCms();
        app.MapFrontEndCache();
        app.MapRecaptcha();
        return app;
    }
}

/*
 * Starts one shared copy of the application and one StandInHost app for every test class in the
 * "app" collection, and gives tests service scopes, access tokens and bare requests. The
 * constructor starts the StandIn host first, because its bound address and the credentials in its
 * StandInSettings are copied into environment variables. Only then does it create the
 * WebApplicationFactory, which reads those variables when the program builds, so this order is
 * required. The database, uploads, forms and mail templates all sit under one temporary Root
 * folder. Dispose deletes that folder after shutting down both hosts.
 */
using Dashboard.Backend.API;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Boots the program's own start (API/Program.cs) once for all tests, on a fresh SQLite file
    /// (the SQL Server stand-in), with the stand-in app from stubs/ on a loopback port.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public WebApplicationFactory<Program> Factory { get; }
        public WebApplication StandIn { get; }
        public string StandInUrl { get; }
        public string Root { get; }

        public AppFixture()
        {
            // A new GUID in the folder name keeps this run's database and folders apart from any
            // other run in the same temp directory.
            Root = Path.Combine(Path.GetTempPath(), "dashboard-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);

            // Port 0 in the HTTP URL makes Kestrel bind a free port, so the real address is known
            // only after StartAsync; that is why Urls is read on the next lines. Tests read the
            // SMTP port from StandInStore.SmtpPort rather than from this setting.
            StandIn = StandInHost.Create(new[] { "--urls", "http://127.0.0.1:0", "--StandIn:Smtp:Port=0" });
            StandIn.StartAsync().GetAwaiter().GetResult();
            StandInUrl = StandIn.Urls.First();

            // These must be set before the factory is created, because the program reads
            // configuration when it builds. A double underscore maps to the ':' section separator,
            // so ConnectionStrings__liveDb is read as ConnectionStrings:liveDb. The variables are
            // process-wide.
            Environment.SetEnvironmentVariable("DatabaseProvider", "Sqlite");
            Environment.SetEnvironmentVariable("ConnectionStrings__liveDb", $"Data Source={Path.Combine(Root, "dashboard.db")}");
            Environment.SetEnvironmentVariable("BaseConfig__UploadPath", Path.Combine(Root, "uploads"));
            Environment.SetEnvironmentVariable("GeneralSettings__formFilePath", Path.Combine(Root, "forms"));
            Environment.SetEnvironmentVariable("BaseConfig__MailTempPath", Path.Combine(Root, "mail"));
            // Localization files are read from the test output folder, not from Root, so they
            // survive the folder delete in Dispose.
            Environment.SetEnvironmentVariable("GeneralSettings__LocalizationFilePath", Path.Combine(AppContext.BaseDirectory, "Localization"));

            // The program's outside servers all point at the stand-in app.
            var standIn = StandIn.Services.GetRequiredService<StandInSettings>();
            Environment.SetEnvironmentVariable("BaseConfig__NextServer", StandInUrl);
            Environment.SetEnvironmentVariable("BaseConfig__PrevServer", StandInUrl + "/");
            Environment.SetEnvironmentVariable("BaseConfig__UploadPathUsername", standIn.NextCmsUsername);
            Environment.SetEnvironmentVariable("BaseConfig__UploadPathPassword", standIn.NextCmsPassword);
            Environment.SetEnvironmentVariable("BaseConfig__CacheClearUrl", StandInUrl);
            Environment.SetEnvironmentVariable("BaseConfig__CacheClearFEUrl", StandInUrl);
            Environment.SetEnvironmentVariable("BaseConfig__CacheToken", standIn.CacheToken);
            Environment.SetEnvironmentVariable("BaseConfig__feCacheClearKey", standIn.FeCacheSecret);
            Environment.SetEnvironmentVariable("BaseConfig__CacheBasicAuthUsername", standIn.CacheBasicUsername);
            Environment.SetEnvironmentVariable("BaseConfig__CacheBasicAuthPassword", standIn.CacheBasicPassword);
            Environment.SetEnvironmentVariable("GoogleCaptcha__SecretKey", standIn.CaptchaSecret);
            // Captcha checks in J8 go to this path on the StandIn host and are checked against
            // CaptchaSecret from its settings.
            Environment.SetEnvironmentVariable("GoogleCaptcha__VerifyUrl", StandInUrl + "/recaptcha/api/siteverify");

            Factory = new WebApplicationFactory<Program>();
            // Resolving a service forces the factory to build and start the program now. A startup
            // failure therefore shows up while the fixture is being built, not inside whichever
            // test happens to run first.
            Factory.Services.GetRequiredService<IServiceProvider>();
        }

        /// <summary>
        /// Each call opens a new DI scope that the caller must dispose; scoped services such as the
        /// managers have to be resolved from it.
        /// </summary>
        public IServiceScope Scope() => Factory.Services.CreateScope();

        /// <summary>
        /// Resolved from the StandIn host's container. Tests read the cache-clear calls and the
        /// mail it recorded from this store.
        /// </summary>
        public StandInStore Store => StandIn.Services.GetRequiredService<StandInStore>();

        /// <summary>
        /// Signs in through AuthManager.LoginAsync and returns the access token.
        /// </summary>
        public async Task<string> Token(string email = Seed.AdminEmail, string password = Seed.AdminPassword)
        {
            // With no arguments this signs in as the seeded admin. The scope is disposed once the
            // token string has been read.
            using var scope = Scope();
            var result = await Get<IAuthManager>(scope).LoginAsync(new UserForLoginDto { Email = email, Password = password }, Request());
            return result.data.Token;
        }

        public T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

        public static HttpRequest Request(string token = null)
        {
            var context = new DefaultHttpContext();
            context.Connection.RemoteIpAddress = System.Net.IPAddress.Loopback;
            if (token != null)
                context.Request.Headers.Authorization = "Bearer " + token;
            return context.Request;
        }

        /// <summary>
        /// Shuts down the application first, then the StandIn host, and finally deletes Root with
        /// everything in it.
        /// </summary>
        public void Dispose()
        {
            Factory.Dispose();
            StandIn.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// xUnit builds one AppFixture for all classes marked [Collection("app")] and disposes it after
    /// the last of them. Tests in one collection do not run in parallel, but they all share the
    /// same database.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}

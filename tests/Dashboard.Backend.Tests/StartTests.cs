/*
 * Builds a fresh service collection with AddBLLServices, then checks that the running test host
 * resolves every service type it registers inside a scope, and that the host's hosted services
 * include the cache invalidation queue.
 */
using Dashboard.Backend.BLL;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dashboard.Backend.Tests
{
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture _app;
        public StartTests(AppFixture app) => _app = app;

        [Fact]
        public void Start_resolves_every_service_AddBLLServices_registers_and_runs_the_cache_worker()
        {
            // An empty configuration is enough here because this collection only supplies the list
            // of types to resolve.
            var registered = new ServiceCollection().AddBLLServices(new ConfigurationBuilder().Build());
            using var scope = _app.Scope();
            foreach (var descriptor in registered)
            {
                Assert.NotNull(scope.ServiceProvider.GetRequiredService(descriptor.ServiceType));
            }
            Assert.Contains(_app.Factory.Services.GetServices<IHostedService>(), s => s is BLL.Services.CacheInvalidationQueue);
        }
    }
}

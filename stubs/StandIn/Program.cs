// Stand-in: entry point of the app that replaces the back end's outside servers (next CMS,
// front-end cache, reCAPTCHA siteverify, SMTP) on this machine.
// A namespaced class rather than top-level statements, so no global Program type clashes with the
// API's Program in a project that references both.
namespace Dashboard.Backend.StandIn;

internal static class Program
{
    private static void Main(string[] args) => StandInHost.Create(args).Run();
}

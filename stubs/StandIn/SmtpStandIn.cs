// Stand-in: replaces the SMTP server MailHelper sends to, by running netDumbster (a fake SMTP
// server that keeps the messages) on 127.0.0.1 while the app runs.
using System.Net;
using netDumbster.smtp;

namespace Dashboard.Backend.StandIn;

internal sealed class SmtpStandIn : IHostedService
{
    private readonly StandInStore _store;
    private readonly StandInSettings _settings;
    private readonly ILogger<SmtpStandIn> _logger;

    public SmtpStandIn(StandInStore store, StandInSettings settings, ILogger<SmtpStandIn> logger)
    {
        _store = store;
        _settings = settings;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var configuration = Configuration.Configure().WithAddress(IPAddress.Loopback);
        // A fixed port must really be free: without this a second listener could share it.
        configuration = _settings.SmtpPort > 0
            ? configuration.WithPort(_settings.SmtpPort).DoNotReuseAddress()
            : configuration.WithRandomPort();

        var server = configuration.Build(); // Build() also starts it.
        server.MessageReceived += (_, e) => _logger.LogInformation(
            "SMTP stand-in received mail from {From} to {To}: {Subject}",
            e.Message.FromAddress, string.Join(", ", e.Message.ToAddresses.Select(a => a.Address)), e.Message.Subject);

        _store.SmtpServer = server;
        _store.SmtpPort = server.Configuration.Port;
        _logger.LogInformation("SMTP stand-in listening on 127.0.0.1:{Port}", _store.SmtpPort);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _store.SmtpServer?.Stop();
        return Task.CompletedTask;
    }
}

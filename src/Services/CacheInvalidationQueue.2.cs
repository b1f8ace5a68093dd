/*
 * Separates page cache clearing from its callers. EnqueuePageClear puts a job into an in-memory
 * bounded channel and returns at once. ExecuteAsync runs as a hosted background service, reads the
 * jobs one by one and awaits ClearPageAsync for each, so pages are cleared in the order they were
 * queued.
 */
using System.Threading.Channels;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.BLL.Services;

/// <summary>
/// Cache temizleme isteklerini arka plan kuyruğu ile asenkron gerçekleştirir
/// Her talebi kuyruğa ekler, tek bir arka plan worker sırayla HTTP isteği atar
/// </summary>
public class CacheInvalidationQueue : BackgroundService, ICacheInvalidationQueue
{
    private readonly ICacheInvalidationService _cacheInvalidation;
    private readonly ILogger<CacheInvalidationQueue> _logger;
    /// <summary>
    /// Holds at most 500 pending jobs; once full, DropOldest discards the oldest waiting job to
    /// make room for the new one.
    /// </summary>
    private readonly Channel<PageClearJob> _channel = Channel.CreateBounded<PageClearJob>(
        new BoundedChannelOptions(capacity: 500)
        {
            FullMode = BoundedChannelFullMode.DropOldest
        });
    
    public CacheInvalidationQueue(ICacheInvalidationService cacheInvalidation, ILogger<CacheInvalidationQueue> logger)
    {
        _cacheInvalidation = cacheInvalidation;
        _logger = logger;
    }
    
    public void EnqueuePageClear(string pageSlug, string pageFullUrl)
    {
        if (!_channel.Writer.TryWrite(new PageClearJob(pageSlug, pageFullUrl)))
        {
            _logger.LogWarning("Cache temizleme kuyruğa eklenemedi. Slug={Slug}", pageSlug);
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // A failed job is logged and skipped so the loop keeps draining. The loop ends when
        // stoppingToken is cancelled, and any jobs still queued then are not processed.
        await foreach (var job in _channel.Reader.ReadAllAsync(stoppingToken))
        {
            try
            {
                await _cacheInvalidation.ClearPageAsync(job.PageSlug, job.PageFullUrl);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Arka plan cache temizleme hatası. Slug={Slug}", job.PageSlug);
            }
        }
    }

    private record PageClearJob(string PageSlug, string PageFullUrl);
}

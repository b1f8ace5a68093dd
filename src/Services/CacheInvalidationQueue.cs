/*
 * Queues page cache clears so callers return at once, while a hosted background loop calls
 * ICacheInvalidationService for each job in arrival order. EnqueuePageClear is the only writer to
 * the shared channel and ExecuteAsync its only reader.
 */
using System.Threading.Channels;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.BLL.Services;

/// <summary>
/// Sayfa değişikliklerini cache temizleme işlemlerini bir bounded channel üzerinden
/// arka plan worker'ına devreder. İstek akışı engellenmez; cache I/O fail olsa bile
/// kullanıcıya "güncellendi" mesajı dönebilir.
/// </summary>
public class CacheInvalidationQueue : BackgroundService, ICacheInvalidationQueue
{
    // Bounded + DropOldest: kuyruk fill olunca eski isteği atar, yeni iş önceliklenir.
    private readonly Channel<PageClearJob> _channel = Channel.CreateBounded<PageClearJob>(
        new BoundedChannelOptions(capacity: 500)
        {
            FullMode = BoundedChannelFullMode.DropOldest
        });

    private readonly ICacheInvalidationService _cacheInvalidation;
    private readonly ILogger<CacheInvalidationQueue> _logger;

    public CacheInvalidationQueue(
        ICacheInvalidationService cacheInvalidation,
        ILogger<CacheInvalidationQueue> logger)
    {
        _cacheInvalidation = cacheInvalidation;
        _logger = logger;
    }

    /// <summary>
    /// Sayfa hiyerarşisindeki tüm cache key'lerini temizleme işini kuyruğa ekler.
    /// Non-blocking — kuyruğa yazılamazsa sadece log atılır.
    /// </summary>
    public void EnqueuePageClear(string pageSlug, string pageFullUrl)
    {
        // With DropOldest, a full channel discards its oldest job and accepts this one, so
        // TryWrite fails only after the writer is completed.
        if (!_channel.Writer.TryWrite(new PageClearJob(pageSlug, pageFullUrl)))
        {
            _logger.LogWarning(
                "Cache temizleme kuyruğa eklenemedi. Slug={Slug}",
                pageSlug);
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The loop ends when stoppingToken is cancelled at host shutdown; jobs still queued at
        // that point are not run.
        await foreach (var job in _channel.Reader.ReadAllAsync(stoppingToken))
        {
            // Catching per job keeps one failed clear from ending the loop and stopping all later
            // clears.
            try
            {
                await _cacheInvalidation.ClearPageAsync(job.PageSlug, job.PageFullUrl);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Arka plan cache temizleme hatası. Slug={Slug}",
                    job.PageSlug);
            }
        }
    }

    private record PageClearJob(string PageSlug, string PageFullUrl);
}

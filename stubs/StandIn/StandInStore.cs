// Stand-in: what the app replacing the back end's outside servers (next CMS, front-end cache,
// reCAPTCHA siteverify, SMTP) has issued and received, kept in memory for tests to read.
using System.Security.Cryptography;
using netDumbster.smtp;

namespace Dashboard.Backend.StandIn;

/// <summary>One cache clear the stand-in accepted.</summary>
/// <param name="Path">"/cache/clear-page-cache", "/cache/clear" or "/api/clear-cache".</param>
/// <param name="Target">The url query value, the type query value, or null for "/cache/clear".</param>
/// <param name="Auth">"token", "basic" or "secret": what let the call in.</param>
public sealed record CacheClear(string Path, string Target, string Auth);

/// <summary>Thread-safe; one instance per app, registered as a singleton.</summary>
public sealed class StandInStore
{
    private readonly object _lock = new();
    private readonly HashSet<string> _tokens = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<string>> _received = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, byte[]> _files = new(StringComparer.Ordinal);
    private readonly List<CacheClear> _cacheClears = new();

    // ---- next CMS: tokens ----

    public string IssueToken()
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        lock (_lock) _tokens.Add(token);
        return token;
    }

    public bool IsTokenValid(string token)
    {
        if (string.IsNullOrEmpty(token)) return false;
        lock (_lock) return _tokens.Contains(token);
    }

    public IReadOnlyList<string> Tokens
    {
        get { lock (_lock) return _tokens.ToList(); }
    }

    // ---- next CMS: JSON bodies received, per kind, in order ----

    /// <summary>
    /// Kind is the path segment after "/publish/" ("syncpage", "synccontainer", "syncpcom", …),
    /// or the whole path without its leading "/" for a POST elsewhere.
    /// </summary>
    public void AddReceived(string kind, string json)
    {
        lock (_lock)
        {
            if (!_received.TryGetValue(kind, out var list))
                _received[kind] = list = new List<string>();
            list.Add(json);
        }
    }

    /// <summary>The raw JSON bodies received for this kind, oldest first; empty when none.</summary>
    public IReadOnlyList<string> Received(string kind)
    {
        lock (_lock) return _received.TryGetValue(kind, out var list) ? list.ToList() : new List<string>();
    }

    public IReadOnlyList<string> ReceivedKinds
    {
        get { lock (_lock) return _received.Keys.ToList(); }
    }

    // ---- next CMS / previous server: files held, keyed by FileKey(link) ----

    /// <summary>
    /// The key a link is held under, the path under uploads/ as the receiving side derives it:
    /// "http://host/uploads/a/b.jpg", "/uploads/a/b.jpg", "uploads/a/b.jpg" and "a/b.jpg" all
    /// give "a/b.jpg".
    /// </summary>
    public static string FileKey(string link)
    {
        if (string.IsNullOrWhiteSpace(link)) return string.Empty;
        var path = link.Trim();
        if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            path = Uri.UnescapeDataString(uri.AbsolutePath);
        path = path.Replace('\\', '/').TrimStart('/');
        if (path.StartsWith("uploads/", StringComparison.Ordinal))
            path = path.Substring("uploads/".Length);
        return path;
    }

    public void PutFile(string link, byte[] bytes)
    {
        var key = FileKey(link);
        if (key.Length == 0) throw new ArgumentException("The link gives an empty path.", nameof(link));
        lock (_lock) _files[key] = bytes.ToArray();
    }

    public bool TryGetFile(string link, out byte[] bytes)
    {
        lock (_lock)
        {
            if (_files.TryGetValue(FileKey(link), out var held))
            {
                bytes = held.ToArray();
                return true;
            }
        }
        bytes = null;
        return false;
    }

    public bool HoldsFile(string link)
    {
        lock (_lock) return _files.ContainsKey(FileKey(link));
    }

    /// <summary>A copy of the files held, keyed by FileKey.</summary>
    public IReadOnlyDictionary<string, byte[]> Files
    {
        get { lock (_lock) return _files.ToDictionary(f => f.Key, f => f.Value.ToArray()); }
    }

    // ---- front-end cache ----

    public void AddCacheClear(CacheClear entry)
    {
        lock (_lock) _cacheClears.Add(entry);
    }

    public IReadOnlyList<CacheClear> CacheClears
    {
        get { lock (_lock) return _cacheClears.ToList(); }
    }

    // ---- SMTP (netDumbster) ----

    /// <summary>The running netDumbster server; set once the app has started.</summary>
    public SimpleSmtpServer SmtpServer { get; internal set; }

    /// <summary>The port the SMTP server listens on (127.0.0.1); set once the app has started.</summary>
    public int SmtpPort { get; internal set; }

    /// <summary>The mails the SMTP server has received, oldest first.</summary>
    public IReadOnlyList<SmtpMessage> ReceivedMail => SmtpServer?.ReceivedEmail ?? Array.Empty<SmtpMessage>();

    /// <summary>Forgets everything received (bodies, files, cache clears, mail); tokens stay valid.</summary>
    public void Clear()
    {
        lock (_lock)
        {
            _received.Clear();
            _files.Clear();
            _cacheClears.Clear();
        }
        SmtpServer?.ClearReceivedEmail();
    }
}

/*
 * Wraps IMemoryCache and records every key written through Set, so that ClearAll evicts exactly
 * those entries. Get and TryGet read straight from the underlying cache.
 */
using Dashboard.Backend.BLL.Caching.Interface;
using Microsoft.Extensions.Caching.Memory;

namespace Dashboard.Backend.BLL.Caching;

public class MyMemoryCache : IMyMemoryCache
{
    private readonly IMemoryCache _cache;
    /// <summary>
    /// Only keys passed to Set are tracked. Entries added to the injected IMemoryCache by other
    /// code are not touched by ClearAll.
    /// </summary>
    private readonly HashSet<string> _cacheKeys = new(); // kaydettiğimiz key'ler

    public MyMemoryCache(IMemoryCache cache)
    {
        _cache = cache;
    }

    public void Set<T>(string key, T value, MemoryCacheEntryOptions options)
    {
        _cache.Set(key, value, options);
        _cacheKeys.Add(key);
    }

    public T Get<T>(string key)
    {
        // A missing key, or one holding a value of another type, yields default(T), which looks
        // the same as a stored default; TryGet tells the two apart.
        return _cache.TryGetValue(key, out T value) ? value : default;
    }

    public void Remove(string key)
    {
        _cache.Remove(key);
        _cacheKeys.Remove(key);
    }
    public void ClearAll()
    {
        foreach (var key in _cacheKeys)
        {
            _cache.Remove(key);
        }
        _cacheKeys.Clear();
    }

    // Ekstra: key varsa döndürür
    public bool TryGet<T>(string key, out T value)
    {
        return _cache.TryGetValue(key, out value);
    }
}

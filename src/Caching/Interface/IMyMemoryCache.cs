/*
 * Contract for a memory cache wrapper that can also drop, through ClearAll, every entry it has
 * stored.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Dashboard.Backend.BLL.Caching.Interface;

public interface IMyMemoryCache
{
    void Set<T>(string key, T value, MemoryCacheEntryOptions options);

    T Get<T>(string key);

    bool TryGet<T>(string key, out T value);

    void Remove(string key);

    void ClearAll();
}

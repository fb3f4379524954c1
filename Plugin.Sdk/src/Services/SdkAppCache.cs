/*
 * Implements IAppCache by forwarding every call unchanged to a LazyCache CachingService. Each call
 * writes one Information log line with the key and the type argument's name. Logging happens
 * before the call, except in TryGetValue, so the line appears even when the cache throws.
 */
using System;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Serilog;

namespace Plugin.Sdk.Services;

/// <summary>
/// Обертка для LazyCache с логированием всех обращений к кэшу
/// </summary>
public class SdkAppCache(CachingService cache, ILogger logger) : IAppCache
{
    /// <inheritdoc />
    public ICacheProvider CacheProvider => cache.CacheProvider;

    /// <inheritdoc />
    public CacheDefaults DefaultCachePolicy => cache.DefaultCachePolicy;

    /// <inheritdoc />
    public void Add<T>(string key, T item, MemoryCacheEntryOptions policy)
    {
        // typeof(T).Name drops generic arguments, so for List<string> the log shows "List`1".
        logger.Information("Cache ADD - Key: {Key}, Type: {Type}", key, typeof(T).Name);
        cache.Add(key, item, policy);
    }

    /// <inheritdoc />
    public T Get<T>(string key)
    {
        logger.Information("Cache GET - Key: {Key}, Type: {Type}", key, typeof(T).Name);
        return cache.Get<T>(key);
    }

    /// <inheritdoc />
    public async Task<T> GetAsync<T>(string key)
    {
        logger.Information("Cache GET_ASYNC - Key: {Key}, Type: {Type}", key, typeof(T).Name);
        return await cache.GetAsync<T>(key);
    }

    /// <inheritdoc />
    public T GetOrAdd<T>(string key, Func<ICacheEntry, T> addItemFactory)
    {
        logger.Information("Cache GET_OR_ADD - Key: {Key}, Type: {Type}", key, typeof(T).Name);
        // The log line is the same for a hit and a miss, so it does not show whether the factory
        // ran.
        return cache.GetOrAdd(key, addItemFactory);
    }

    /// <inheritdoc />
    public T GetOrAdd<T>(string key, Func<ICacheEntry, T> addItemFactory, MemoryCacheEntryOptions policy)
    {
        logger.Information("Cache GET_OR_ADD_WITH_POLICY - Key: {Key}, Type: {Type}", key, typeof(T).Name);
        return cache.GetOrAdd(key, addItemFactory, policy);
    }

    /// <inheritdoc />
    public async Task<T> GetOrAddAsync<T>(string key, Func<ICacheEntry, Task<T>> addItemFactory)
    {
        logger.Information("Cache GET_OR_ADD_ASYNC - Key: {Key}, Type: {Type}", key, typeof(T).Name);
        return await cache.GetOrAddAsync(key, addItemFactory);
    }

    /// <inheritdoc />
    public async Task<T> GetOrAddAsync<T>(string key, Func<ICacheEntry, Task<T>> addItemFactory, MemoryCacheEntryOptions policy)
    {
        logger.Information("Cache GET_OR_ADD_ASYNC_WITH_POLICY - Key: {Key}, Type: {Type}", key, typeof(T).Name);
        return await cache.GetOrAddAsync(key, addItemFactory, policy);
    }

    /// <inheritdoc />
    public void Remove(string key)
    {
        // Remove takes no type argument, so only the key is logged.
        logger.Information("Cache REMOVE - Key: {Key}", key);
        cache.Remove(key);
    }

    /// <inheritdoc />
    public bool TryGetValue<T>(string key, out T value)
    {
        // The lookup runs first so that the log line can include whether the key was found.
        var result = cache.TryGetValue(key, out value);
        logger.Information("Cache TRY_GET_VALUE - Key: {Key}, Type: {Type}, Found: {Found}",
            key, typeof(T).Name, result);
        return result;
    }
}

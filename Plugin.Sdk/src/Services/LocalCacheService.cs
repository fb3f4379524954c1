/*
 * Persists plugin data between runs in a LiteDB file under the terminal's configuration directory.
 * Each entry is keyed by a string, optionally combined with a Guid. InitializeDataBase must run
 * before any other call: it opens the database, binds the collection and drops entries older than
 * seven days. Every operation catches and logs its own exceptions instead of throwing. A failed
 * initialization therefore leaves the collection null, after which later calls only log errors and
 * Get returns default. Successful operations taking over 800 ms are logged as warnings.
 */
using System;
using System.Diagnostics;
using System.IO;
using LiteDB;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Serilog;

namespace Plugin.Sdk.Services;

public class LocalCacheService : ILocalCacheService
{
    private readonly ILogger _logger;
    private readonly GeneralTerminalInfo _generalTerminal;
    private LiteDatabase _liteDatabase;
    private ILiteCollection<CachedItem> _collection;

    public LocalCacheService(GeneralTerminalInfo generalTerminal,
        ILogger logger)
    {
        _generalTerminal = generalTerminal;
        _logger = logger;
    }

    /// <summary>
    /// Failures here are logged as Fatal and not rethrown, so the caller gets no signal beyond the
    /// log.
    /// </summary>
    internal void InitializeDataBase()
    {
        try
        {
            var localCacheDirectory = Path.Combine(_generalTerminal.ConfigsDirectoryPath, "LocalCacheData");
            if (!Directory.Exists(localCacheDirectory))
                Directory.CreateDirectory(localCacheDirectory);

            var filePath = Path.Combine(localCacheDirectory, "LocalCacheData.db");
            _liteDatabase = new LiteDatabase(filePath);
            _collection = _liteDatabase.GetCollection<CachedItem>("cache");
            // Expiry runs only here; with 7 days, the removal log reports 168 hours.
            ClearOldData(TimeSpan.FromDays(7));
        }
        catch (Exception ex)
        {
            _logger?.Fatal(ex,
                "Не удалось запустить сервис локального кеширования: {ErMsg}",
                ex.Message);
        }
    }


    public void Insert<T>(string key, T data, Guid id = default)
    {
        var sw = Stopwatch.StartNew();
        var cacheKey = GetCacheKey(key, id);
        var keyBsonValue = new BsonValue(cacheKey);

        try
        {
            var insertData = new CachedItem
            {
                Data = data,
                CreatedAt = DateTimeOffset.UtcNow
            };
            // Upsert by id: writing an existing key replaces the value and restarts its seven-day
            // age, because CreatedAt is set anew.
            _collection.Upsert(keyBsonValue, insertData);

            _logger?.Information("[{Service}] По ключу {CacheKey} было записано значение {@Data}",
                nameof(LocalCacheService),
                cacheKey,
                data);
            LogElapsedTime(sw);
        }
        catch (Exception ex)
        {
            _logger?.Error(ex,
                "[{Service}] При записи в локальный кэш по ключу {CacheKey} произошла ошибка: {ErrorMessage}",
                nameof(LocalCacheService),
                cacheKey,
                ex.Message);
        }
    }

    public T Get<T>(string key, Guid id = default)
    {
        var sw = Stopwatch.StartNew();
        var cacheKey = GetCacheKey(key, id);
        var keyBsonValue = new BsonValue(cacheKey);
        try
        {
            var result = _collection.FindById(keyBsonValue);
            LogElapsedTime(sw);
            // A missing entry or null data gives default(T). A stored value that is not a T throws
            // InvalidCastException, which the catch logs before returning default.
            return result?.Data == null ? default : (T)result.Data;
        }
        catch (Exception ex)
        {
            _logger?.Error(ex,
                "[{Service}] При получении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}",
                nameof(LocalCacheService),
                cacheKey,
                ex.Message);
            return default;
        }
    }

    public void Remove(string key, Guid id = default)
    {
        var sw = Stopwatch.StartNew();
        var cacheKey = GetCacheKey(key, id);
        var keyBsonValue = new BsonValue(cacheKey);
        try
        {
            // The Delete result is not checked, so the information line is written whether or not
            // the key existed.
            _collection.Delete(keyBsonValue);
            _logger?.Information("[{Service}] По ключу {CacheKey} было удалено значение",
                nameof(LocalCacheService),
                cacheKey);
            LogElapsedTime(sw);
        }
        catch (Exception ex)
        {
            _logger?.Error(ex,
                "[{Service}] При удалении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}",
                nameof(LocalCacheService),
                cacheKey,
                ex.Message);
        }
    }

    public void Clear()
    {
        var sw = Stopwatch.StartNew();
        try
        {
            var removedCount = _collection.DeleteAll();
            _logger?.Information("[{Service}] Локальный кэш был полностью очищен, записей удалено: {Count}",
                nameof(LocalCacheService),
                removedCount);
            LogElapsedTime(sw);
        }
        catch (Exception ex)
        {
            _logger?.Error(ex,
                "[{Service}] При полной очистке локального кэша произошла ошибка: {ErrorMessage}",
                nameof(LocalCacheService),
                ex.Message);
        }
    }

    public void ClearOldData(TimeSpan staleThreshold)
    {
        var sw = Stopwatch.StartNew();
        var threshold = DateTimeOffset.UtcNow.Subtract(staleThreshold);
        try
        {
            // Example with 7 days: an item written 8 days ago is deleted and one written 6 days
            // ago stays. Both sides of the comparison are UTC.
            var removedCount = _collection.DeleteMany(i => i.CreatedAt < threshold);
            if (removedCount > 0)
                _logger?.Information("[{Service}] Было удалено {KeysCount} ключей, созданных ранее чем {Hours} часов назад",
                    nameof(LocalCacheService),
                    removedCount,
                    staleThreshold.TotalHours);
            LogElapsedTime(sw);
        }
        catch (Exception ex)
        {
            _logger?.Error(ex,
                "[{Service}] При удалении данных из локального кэша по временному промежутку произошла ошибка: {ErrorMessage}",
                nameof(LocalCacheService),
                ex.Message);
        }
    }

    /// <summary>
    /// Omitting id and passing Guid.Empty give the same key. Otherwise the Guid is appended in its
    /// default hyphenated form, so "orders" becomes "orders-" followed by 36 characters.
    /// </summary>
    private string GetCacheKey(string key, Guid id)
    {
        return id == default
            ? key
            : $"{key}-{id}";
    }

    private void LogElapsedTime(Stopwatch sw)
    {
        // Only called on success paths, so time spent before an exception is never reported.
        if (sw.Elapsed > TimeSpan.FromMilliseconds(800))
        {
            // Frame 0 is this method, so frame 1 names the calling operation, such as Insert or
            // Get.
            var stackTrace = new StackTrace();
            _logger?.Warning("[{Service}] На операцию {MethodName} было затрачено {Elapsed} сек.",
                nameof(LocalCacheService),
                stackTrace.GetFrame(1)?.GetMethod().Name,
                sw.Elapsed.TotalSeconds.ToString("F3"));
        }
    }

    private class CachedItem
    {
        /// <summary>
        /// Stored as object, so one collection holds values of any type.
        /// </summary>
        public object Data { get; set; }

        public DateTimeOffset CreatedAt { get; set; }
    }
}

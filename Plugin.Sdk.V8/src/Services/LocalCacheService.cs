/*
 * Keeps a key-value cache in a LiteDB file under the plugin's configs directory, so values survive
 * restarts. InitializeDataBase must run first: it opens the file, binds the shared collection that
 * every other method uses, and purges entries older than seven days. Insert, Get and Remove build
 * the same string id from a key and an optional Guid. Each operation logs its failures instead of
 * throwing, and Get returns default in that case. A successful operation slower than 800 ms also
 * logs a warning naming the calling method.
 */
using System.Diagnostics;
using LiteDB;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;
using System;
using System.IO;

namespace Plugin.Sdk.Services
{
    public class LocalCacheService : ILocalCacheService, IDisposable
    {
        private readonly ILogger _logger;
        private LiteDatabase _liteDatabase;
        /// <summary>
        /// Null until InitializeDataBase succeeds; calls made earlier throw inside their try block
        /// and are only logged.
        /// </summary>
        private ILiteCollection<CachedItem> _collection;

        public LocalCacheService(ILogger logger)
        {
            _logger = logger;
        }

        public void InitializeDataBase()
        {
            try
            {
                var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "LocalCacheData");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                
                var dbPath = Path.Combine(path, "LocalCacheData.db");
                // A repeated start releases the file held by the previous one.
                _liteDatabase?.Dispose();
                _liteDatabase = new LiteDatabase(dbPath);
                _collection = _liteDatabase.GetCollection<CachedItem>("cache");
                // Startup purge: anything written more than seven days ago is dropped each time
                // the cache is opened.
                ClearOldData(TimeSpan.FromDays(7));
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller gets no signal that the
                // cache failed to open.
                _logger?.Fatal(ex, "Не удалось запустить сервис локального кеширования: {ErMsg}", ex.Message);
            }
        }

        public void Insert<T>(string key, T data, Guid id = default)
        {
            var sw = Stopwatch.StartNew();
            var cacheKey = GetCacheKey(key, id);
            var objectId = new BsonValue(cacheKey);

            try
            {
                var value = new CachedItem { Data = data, CreatedAt = DateTimeOffset.UtcNow };
                // Upsert replaces an entry with the same id and stamps a new CreatedAt, so
                // rewriting a key restarts its seven-day age.
                _collection.Upsert(objectId, value);
                _logger?.Information("[{Service}] По ключу {CacheKey} было записано значение {@Data}", nameof(LocalCacheService), cacheKey, data);
                // Timing is checked only when the write succeeded; a failed write logs the error
                // but no duration.
                LogElapsedTime(sw);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "[{Service}] При записи в локальный кэш по ключу {CacheKey} произошла ошибка: {ErrorMessage}", nameof(LocalCacheService), cacheKey, ex.Message);
            }
        }

        public T Get<T>(string key, Guid id = default)
        {
            var sw = Stopwatch.StartNew();
            var cacheKey = GetCacheKey(key, id);
            var objectId = new BsonValue(cacheKey);

            try
            {
                var value = _collection.FindById(objectId);
                LogElapsedTime(sw);
                // A missing id or null Data gives default; if the stored object cannot be cast to
                // T, the exception is caught below and default is returned as well.
                return value?.Data != null ? (T)value.Data : default;
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "[{Service}] При получении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}", nameof(LocalCacheService), cacheKey, ex.Message);
                return default;
            }
        }

        public void Remove(string key, Guid id = default)
        {
            var sw = Stopwatch.StartNew();
            var cacheKey = GetCacheKey(key, id);
            var objectId = new BsonValue(cacheKey);

            try
            {
                // This call sits in a try block, so a failure goes to the catch and skips both the
                // removal log and the timing check.
                _collection.Delete(objectId);
                _logger?.Information("[{Service}] По ключу {CacheKey} было удалено значение", nameof(LocalCacheService), cacheKey);
                LogElapsedTime(sw);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "[{Service}] При удалении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}", nameof(LocalCacheService), cacheKey, ex.Message);
            }
        }

        public void Clear()
        {
            var sw = Stopwatch.StartNew();
            try
            {
                var count = _collection.DeleteAll();
                _logger?.Information("[{Service}] Локальный кэш был полностью очищен, записей удалено: {Count}", nameof(LocalCacheService), count);
                LogElapsedTime(sw);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "[{Service}] При полной очистке локального кэша произошла ошибка: {ErrorMessage}", nameof(LocalCacheService), ex.Message);
            }
        }

        public void ClearOldData(TimeSpan staleThreshold)
        {
            var sw = Stopwatch.StartNew();
            var threshold = DateTimeOffset.UtcNow.Subtract(staleThreshold);

            try
            {
                // With the seven-day startup value, threshold is now minus 168 hours; entries
                // stamped earlier are deleted and the log reports 168.
                var removed = _collection.DeleteMany(i => i.CreatedAt < threshold);
                if (removed > 0)
                {
                    _logger?.Information("[{Service}] Было удалено {KeysCount} ключей, созданных ранее чем {Hours} часов назад", nameof(LocalCacheService), removed, staleThreshold.TotalHours);
                }
                LogElapsedTime(sw);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "[{Service}] При удалении данных из локального кэша по временному промежутку произошла ошибка: {ErrorMessage}", nameof(LocalCacheService), ex.Message);
            }
        }

        /// <summary>
        /// Releases the database file; the container calls this when the plugin stops.
        /// </summary>
        public void Dispose()
        {
            _liteDatabase?.Dispose();
        }

        private string GetCacheKey(string key, Guid id)
        {
            // Key "order" with a non-empty Guid becomes "order-" followed by the Guid; with
            // Guid.Empty it stays "order", so both forms address different entries.
            return id != default ? $"{key}-{id}" : key;
        }

        private void LogElapsedTime(Stopwatch sw)
        {
            if (sw.Elapsed > TimeSpan.FromMilliseconds(800))
            {
                // Frame 1 is the method that called LogElapsedTime, such as Get or Insert, which
                // gives the warning its operation name.
                var stackTrace = new StackTrace();
                _logger?.Warning("[{Service}] На операцию {MethodName} было затрачено {Elapsed} сек.", nameof(LocalCacheService), stackTrace.GetFrame(1)?.GetMethod().Name, sw.Elapsed.TotalSeconds.ToString("F3"));
            }
        }

        /// <summary>
        /// Wraps each cached value with its UTC write time, which ClearOldData compares against its
        /// cutoff.
        /// </summary>
        class CachedItem
        {
            public object Data { get; set; }
            public DateTimeOffset CreatedAt { get; set; }
        }
    }
}

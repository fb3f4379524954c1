/*
 * Loads, caches, saves and announces a typed configuration kept as an XML file. Get reads through
 * a ten-minute cache keyed by the config file name and calls Load on a miss. Load prefers the file
 * in the configs directory. Failing that, it seeds the file from a base file beside the assembly,
 * or from the subclass default, and writes the seed back through Save. Save writes the file,
 * evicts the cache entry so the next Get reloads it, and pushes the new value to Changed
 * subscribers.
 */
#region

using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.V8.Interfaces;
using Resto.Front.Api;
using Serilog;

#endregion

namespace Plugin.Sdk.V8.Services;

/// <summary>
///     Базовый сервис конфигурации
/// </summary>
public abstract class BaseConfigurationService<TConfig> : IBaseConfigurationService<TConfig>, IDisposable
    where TConfig : class
{
    private readonly IPluginIntegrationService _integrationService;
    private readonly Subject<TConfig> _changed;
    private readonly IAppCache _appCache;
    private readonly ILogger _logger;

    /// <summary>
    /// Hash of the value Get last published. It starts at zero, so the first Get publishes unless
    /// the value's hash is zero.
    /// </summary>
    private int _lastConfigHashCode;

    protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache,
        ILogger logger)
    {
        _integrationService = integrationService;
        _appCache = appCache;
        _logger = logger;
        _changed = new Subject<TConfig>();
    }

    /// <summary>
    ///     Подписка на изменение конфигурации
    /// </summary>
    public IObservable<TConfig> Changed => _changed.AsObservable();

    /// <summary>
    ///     Получить конфигурацию
    /// </summary>
    public TConfig Get()
    {
        var options = new MemoryCacheEntryOptions
        {
            // Абсолютное время жизни записи
            AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(10)
        };

        var cacheValue = _appCache.GetOrAdd(ConfigFileName, Load, options);

        // Change is judged by GetHashCode alone. Repeated cache hits on the same instance stay
        // silent, while an object reloaded after expiry or Save counts as new whenever its hash
        // differs.
        var currentHashCode = cacheValue.GetHashCode();
        if (currentHashCode == _lastConfigHashCode)
            return cacheValue;

        _changed.OnNext(cacheValue);
        // Save does not update this field, so the first Get after a Save can publish the reloaded
        // value a second time.
        _lastConfigHashCode = currentHashCode;

        return cacheValue;
    }

    /// <summary>
    ///     Загрузить локальную конфигурацию
    /// </summary>
    public virtual TConfig Load()
    {
        var result = GetDefaultConfig();

        try
        {
            var currentConfigFilePath = GetConfigFilePath();
            if (File.Exists(currentConfigFilePath))
                return result = GetConfigAsObject(File.ReadAllText(currentConfigFilePath));

            var baseConfigFilePath = GetBaseConfigFilePath();

            if (!File.Exists(baseConfigFilePath))
            {
                // When neither file exists, the default is written out so later loads find it.
                Save(result);
                return result;
            }
            
            result = GetConfigAsObject(File.ReadAllText(baseConfigFilePath));
            // Copying the base file into the configs directory makes later loads take the first
            // branch.
            Save(result);
            return result;
        }
        finally
        {
            _logger?.Information("Загружена локальная конфигурация {Name}: {@Config}", ConfigFileName, result);
        }
    }

    /// <summary>
    ///     Сохранить локальную конфигурацию
    /// </summary>
    public virtual void Save(TConfig config)
    {
        try
        {
            File.WriteAllText(GetConfigFilePath(), GetConfigAsString(config), Encoding.UTF8);
            // Eviction makes the next Get reload the file just written instead of serving the
            // older cached instance.
            _appCache.Remove(ConfigFileName);

            _logger?.Information("Локальная конфигурация {Name} сохранена: {@Config}", ConfigFileName, config);
            _changed.OnNext(config);
        }
        catch (Exception e)
        {
            // Write failures are logged and swallowed, and Changed is not raised because OnNext
            // comes after the write.
            _logger.Information(e, "An error occurred while saving the config: {ErrorMessage}", e.Message);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        _changed.Dispose();
    }

    protected abstract string BaseConfigFileName { get; }

    protected abstract string ConfigFileName { get; }

    protected abstract TConfig GetDefaultConfig();

    /// <summary>
    ///     Получить конфигурацию как строка
    /// </summary>
    protected virtual string GetConfigAsString(TConfig config)
    {
        return config.ToXml();
    }

    /// <summary>
    ///     Получить конфигурацию как объект
    /// </summary>
    protected virtual TConfig GetConfigAsObject(string config)
    {
        return config.GetObjectFromXml<TConfig>();
    }

    protected virtual string GetBaseConfigFilePath()
    {
        // The base file is looked up in the directory of the assembly that contains this class.
        return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!,
            BaseConfigFileName);
    }

    protected virtual string GetConfigFilePath()
    {
        return Path.Combine(_integrationService.GetConfigsDirectoryPath(), ConfigFileName);
    }
}

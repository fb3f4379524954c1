/*
 * Contract for one typed configuration that can be read, reloaded, saved and watched for changes.
 */
using System;

namespace Plugin.Sdk.V8.Interfaces;

/// <summary>
///     Сервис конфигурации
/// </summary>
public interface IBaseConfigurationService<TConfig>
    where TConfig : class
{
    IObservable<TConfig> Changed { get; }

    TConfig Get();

    TConfig Load();

    void Save(TConfig config);
}

/*
 * Keeps a JSON configuration in general_plugin_config.json through the base class and mirrors it
 * to the terminal service. Save writes the file locally, then uploads it in the background.
 * Configurations pushed from the transport, and requests for the local copy, arrive through the
 * two subscriptions made in the constructor.
 */
using System;
using System.Threading.Tasks;
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace Plugin.Sdk.Services;

/// <summary>
///     Конфигурация, сохраняемая локально и отправляемая на транспорт.
/// </summary>
public abstract class RemoteConfigurationService<TConfig> : ConfigurationService<TConfig>
    where TConfig : class
{
    private readonly ITerminalService _terminalService;

    protected RemoteConfigurationService(
        ITerminalService terminalService,
        GeneralTerminalInfo generalTerminal,
        IAppCache appCache,
        ILogger logger)
        : base(generalTerminal, appCache, logger)
    {
        _terminalService = terminalService;

        // LocalSave calls base.Save rather than this class's Save override, so a configuration
        // received from the transport is stored without being uploaded back.
        _terminalService.SubscribeUpdateConfiguration<TConfig>(LocalSave);
        _terminalService.SubscribeTaskCreated<object>("get_local_config", async task => await OnGetLocalConfigAsync(task));
    }

    protected override string ConfigFileName => "general_plugin_config.json";

    public override void Save(TConfig config)
    {
        // Checked before the try, so a call after disposal throws to the caller instead of being
        // logged.
        ThrowIfDisposed();
        try
        {
            base.Save(config);
            // The upload is not awaited, so its failures are logged by the continuation; the catch
            // below sees only errors from the local save.
            Task.Run(async () => await _terminalService.UpdateConfigAsync(config))
                .ContinueWith(task => Logger?.Error(task.Exception, task.Exception!.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (Exception ex)
        {
            Logger?.Error(ex, ex.Message);
        }
    }

    protected override string GetConfigAsString(TConfig config)
    {
        return config.ToJson(Formatting.Indented);
    }

    protected override TConfig GetConfigAsObject(string config)
    {
        return config.GetObjectFromJson<TConfig>();
    }

    private void LocalSave(TConfig config)
    {
        Logger?.Information(
            "[Debug] Была получена удаленная конфигурация начато сохранение.");
        base.Save(config);
    }

    /// <summary>
    /// Answers a get_local_config task: it uploads the current configuration, then marks the task
    /// Success with that configuration as the result. If the upload throws, the task status is not
    /// updated.
    /// </summary>
    private async Task OnGetLocalConfigAsync(TerminalTask<object> task)
    {
        var config = Get();
        await _terminalService.UpdateConfigAsync(config);
        await _terminalService.Client.TryUpdateTaskAsync(task.Id, TerminalTaskStatus.Success, config);
    }
}

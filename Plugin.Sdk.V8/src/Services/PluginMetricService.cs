/*
 * Sends named events to Yandex Metrica, each with a JSON payload describing the host terminal, the
 * current user and optional caller data, and logs every event sent. Both public ReportEvent
 * overloads build fresh metadata through GetMeta, then hand off to the internal overload. That
 * overload normalizes the key and serializes the metadata as the event's message. The constructor
 * points the library at the plugin's data storage directory before activating it with the token
 * from the constants service.
 */
using System;
using System.Linq;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Serilog;
using Yandex.Metrica;
using Newtonsoft.Json;

namespace Plugin.Sdk.Services
{
    public class PluginMetricService : IPluginMetricService
    {
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;

        public PluginMetricService(ILogger logger,
            IOperationService operationService,
            IPluginIntegrationService integrationService,
            IGeneralConstantsService constantsService)
        {
            _logger = logger;
            _operationService = operationService;
            YandexMetricaFolder.SetCurrent(integrationService.GetDataStorageDirectoryPath());
            YandexMetrica.Activate(constantsService.AppMetricaToken);
        }

        public void ReportEvent(string key)
        {
            var meta = GetMeta();
            ReportEvent(key, meta);
        }

        public void ReportEvent<T>(string key, T customData) where T : class
        {
            var meta = GetMeta();
            meta.CustomData = customData;
            ReportEvent(key, meta);
        }

        internal void ReportEvent(string key, Meta meta)
        {
            key = GetPrettyKey(key);
            // Meta, including whatever object CustomData holds, is serialized to JSON and sent as
            // the event's parameter string.
            var messageMetric = JsonConvert.SerializeObject(meta);
            YandexMetrica.ReportEvent(key, messageMetric);
            _logger.Information("[METRIC] [REPORT] KEY:{Key} META:{@Meta}", key, meta);
        }

        internal Meta GetMeta()
        {
            var terminal = _operationService.GetHostTerminal();
            var meta = new Meta
            {
                AtCreatedMillisecond = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond,
                IikoTerminal = new IikoTerminalMeta
                {
                    Id = terminal.Id,
                    Name = terminal.Name
                }
            };
            var user = _operationService.GetCurrentUser();
            // With no logged-in user, IikoUser stays null and serializes as null.
            if (user != null)
            {
                meta.IikoUser = new IikoUserMeta
                {
                    Id = user.Id,
                    Name = user.Name
                };
            }
            return meta;
        }

        /// <summary>
        /// Example: "Open LockScreen" loses its spaces to become OpenLockScreen. Each capital O, L
        /// and S is then replaced by a space plus its lower-case letter, giving " open lock
        /// screen". That is trimmed, underscored and upper-cased to OPEN_LOCK_SCREEN.
        /// </summary>
        internal string GetPrettyKey(string key)
        {
            var result = key.Replace(" ", string.Empty);
            key
                .Where(item => char.IsUpper(item))
                .ToList()
                .ForEach(item =>
                {
                    // Replace changes every occurrence of that capital, so when a capital appears
                    // again in the list, the later pass finds nothing left to change.
                    result = result.Replace($"{item}", $" {item}".ToLower());
                });
            return result.Trim().Replace(" ", "_").ToUpper();
        }

        /// <summary>
        /// Setters are internal, so only this assembly fills the payload; Json.NET serializes it
        /// through the public getters.
        /// </summary>
        internal class Meta
        {
            public long AtCreatedMillisecond { get; internal set; }
            public IikoUserMeta IikoUser { get; internal set; }
            public IikoTerminalMeta IikoTerminal { get; internal set; }
            public object CustomData { get; internal set; }
        }

        internal class IikoUserMeta
        {
            public string Name { get; internal set; }
            public Guid Id { get; internal set; }
        }

        internal class IikoTerminalMeta
        {
            public string Name { get; internal set; }
            public Guid Id { get; internal set; }
        }
    }
}

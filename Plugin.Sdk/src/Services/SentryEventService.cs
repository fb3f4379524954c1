/*
 * Reports named plugin events to Sentry through a client of its own, built in the constructor from
 * the constants service's release type and version. Before each event is sent, BeforeSend strips
 * contexts, modules, platform and several environment fields. TrackEvent builds an Info-level
 * event tagged with the event name, the component key and, when given, the terminal id. It logs
 * any failure rather than rethrowing it.
 */
using System;
using Plugin.Sdk.Helpers;
using Plugin.Sdk.Interfaces;
using Sentry;
using Sentry.Extensibility;
using Serilog;

namespace Plugin.Sdk.Services;

public sealed class SentryEventService : ISentryEventService
{
    private readonly string _sentryDsn;
    private readonly IGeneralConstantsService _constantsService;
    private readonly ISentryClient _sentryClient;
    private readonly ILogger _logger;

    public SentryEventService(IGeneralConstantsService constantsService,
        ILogger logger,
        string sentryDsn = null)
    {
        // Only null falls back to the built-in DSN; any other argument is used as given.
        _sentryDsn = sentryDsn ??
                     "https://00000000000000000000000000000000@sentry.example/0";
        _constantsService = constantsService;
        _logger = logger;
        // Trace sampling is 0 and breadcrumbs are capped at 0, so events carry neither. At most
        // 1000 items wait in the send queue.
        _sentryClient = new SentryClient(new SentryOptions
        {
            Dsn = _sentryDsn,
            TracesSampleRate = 0,
            BackgroundWorker = null,
            MaxQueueItems = 1000,
            BeforeSend = @event =>
            {
                // Убираем контекст интеграций, чтобы лишние метаданные не уходили в Sentry.
                @event.Contexts.Clear();

                // Зависимости плагина/терминала и платформа не нужны для диагностики и
                // раскрывают сборку и окружение установки.
                @event.Modules.Clear();
                @event.Platform = null;

                @event.Logger = null;
                @event.ServerName = null;
                @event.Environment = null;
                @event.Request = null;
                // Returning the event rather than null lets Sentry send it.
                return @event;
            },
            SendDefaultPii = true,
            StackTraceMode = StackTraceMode.Enhanced,
            MaxBreadcrumbs = 0,
            Environment = LoggerHelpers.PrettifyEnvironment(_constantsService.ReleaseType),
            Release = _constantsService.ReleaseVersion
        });
    }

    public void TrackEvent(string eventName,
        string terminalId = null,
        string restaurantName = null)
    {
        try
        {
            // Событие отправляется без исключения, с уровнем Info; Message берётся из имени события.
            var sentryEvent = new SentryEvent
            {
                Message = eventName ?? "",
                Level = SentryLevel.Info
            };

            // Имя события, компонент и идентификатор терминала уходят тегами.
            sentryEvent.SetTag("event", eventName);
            sentryEvent.SetTag("plugin", _constantsService.ComponentKey);

            if (!string.IsNullOrWhiteSpace(terminalId))
                sentryEvent.SetTag("Terminal.Id", terminalId);

            // Имя ресторана передаётся как пользователь события, а не как тег.
            if (!string.IsNullOrWhiteSpace(restaurantName))
                sentryEvent.User = new User
                {
                    Username = restaurantName
                };

            // The returned id appears only in the Verbose log.
            var sentryId = _sentryClient.CaptureEvent(sentryEvent);
            _logger.Verbose(
                "В сентри был зафиксирован евент {EventName}, eventId: {EventId}",
                eventName,
                sentryId);
        }
        catch (Exception ex)
        {
            // Errors from building or capturing the event are logged here and not rethrown to the
            // caller.
            _logger.Error(ex, "Не удалось зафиксировать евент {EventName} в сентри", eventName);
        }
    }
}

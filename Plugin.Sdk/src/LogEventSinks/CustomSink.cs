/*
 * Routes each Serilog event to one of six caller-supplied callbacks chosen by its level, so a host
 * can feed plugin logs into its own logging. The message is rendered once with the given format
 * provider. Error events also pass their exception. Verbose, Debug and Fatal text gets a bracketed
 * level prefix, while Information and Warning text is passed on unchanged.
 */
using System;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Sdk.LogEventSinks;

public class CustomSink : ILogEventSink
{
    private readonly IFormatProvider _formatProvider;
    private readonly Action<string, Exception> _onError;
    private readonly Action<string> _onWarning;
    private readonly Action<string> _onInformation;
    private readonly Action<string> _onVerbose;
    private readonly Action<string> _onDebug;
    private readonly Action<string> _onFatal;

    public CustomSink(IFormatProvider formatProvider,
        Action<string, Exception> onError,
        Action<string> onWarning,
        Action<string> onInformation,
        Action<string> onVerbose,
        Action<string> onDebug,
        Action<string> onFatal)
    {
        _formatProvider = formatProvider;
        _onError = onError;
        _onWarning = onWarning;
        _onInformation = onInformation;
        _onVerbose = onVerbose;
        _onDebug = onDebug;
        _onFatal = onFatal;
    }

    public void Emit(LogEvent logEvent)
    {
        // Rendering fills the template's placeholders with the event's property values, so each
        // callback receives finished text.
        var message = logEvent.RenderMessage(_formatProvider);

        if (logEvent.Level == LogEventLevel.Error)
        {
            _onError.Invoke(message, logEvent.Exception);
            return;
        }

        if (logEvent.Level == LogEventLevel.Information)
        {
            _onInformation.Invoke(message);
            return;
        }

        if (logEvent.Level == LogEventLevel.Verbose)
        {
            _onVerbose.Invoke($"[VERBOSE] {message}");
            return;
        }

        if (logEvent.Level == LogEventLevel.Debug)
        {
            _onDebug.Invoke($"[DEBUG] {message}");
            return;
        }

        if (logEvent.Level == LogEventLevel.Fatal)
        {
            // Fatal callbacks get only the text; unlike the Error branch, the event's exception is
            // not passed on.
            _onFatal.Invoke($"[FATAL] {message}");
            return;
        }

        // Serilog defines six levels and the other five return above, so only Warning reaches this
        // line.
        _onWarning.Invoke(message);
    }
}

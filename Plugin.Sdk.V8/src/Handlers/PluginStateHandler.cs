/*
 * Records which front-office screen is open and reports screen and order events as metrics. The
 * constructor subscribes to both notification streams and writes an initial state at once. Each
 * recognised screen change updates the one shared PluginState and rewrites it as XML in the
 * configs directory. Order changes are only reported, never saved, and Dispose ends both
 * subscriptions.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Text;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Serilog;

namespace Plugin.Sdk.Handlers
{
    [Precreation]
    public sealed class PluginStateHandler : IDisposable
    {
        public class PluginState
        {
            public string CurrentScreen { get; set; }
        }
        
        private readonly IDisposable _subscription;
        
        private readonly ILogger _logger;
        private readonly IPluginMetricService _metricService;
        
        /// <summary>
        /// A single instance that the screen handler changes in place and that is serialized whole
        /// on each save.
        /// </summary>
        private readonly PluginState _lastState;

        public PluginStateHandler(
            ILogger logger,
            IPluginMetricService metricService,
            INotificationService notificationService)
        {
            _logger = logger;
            _metricService = metricService;
            _lastState = new PluginState { CurrentScreen = "LockScreen" };

            var disposable = new CompositeDisposable();
            
            disposable.Add(notificationService.ScreenChanged.Subscribe(OnScreenStateChanged));
            disposable.Add(notificationService.OrderChanged.Subscribe(OnOrderChanged));
            
            _subscription = disposable;
            // Writes the initial LockScreen state immediately, so the file exists before any
            // screen notification arrives.
            SavePluginState(_lastState);
        }

        public void Dispose()
        {
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }

        private void OnOrderChanged(EntityChangedEventArgs<IOrder> arg)
        {
            try
            {
                // The anonymous object becomes the event's CustomData and is serialized to JSON
                // alongside the terminal and user details.
                var context = new
                {
                    Status = arg.Entity.Status.ToString(),
                    ItemsCount = arg.Entity.Items.Count,
                    PaymentsCount = arg.Entity.Payments.Count
                };
                // The key joins the event type and status names with spaces; the metric service
                // turns it into an upper-case underscore key.
                _metricService.ReportEvent($"Order {arg.EventType} {arg.Entity.Status}", context);
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so they don't propagate back into the
                // notification stream that invoked this handler.
                _logger.Error("Fail OnOrderChanged: {ErrorMessage}", e.Message);
            }
        }

        private void OnScreenStateChanged(IScreen screen)
        {
            try
            {
                // Unrecognised screens are ignored entirely: nothing is reported, and the saved
                // file keeps the previous screen.
                if (screen is IUnknownScreen)
                {
                    return;
                }
                
                // Uses the runtime class name of the screen object. A class named LockScreen would
                // give "Open LockScreen", reported as OPEN_LOCK_SCREEN.
                _lastState.CurrentScreen = screen.GetType().Name;
                _metricService.ReportEvent($"Open {_lastState.CurrentScreen}");
                SavePluginState(_lastState);
            }
            catch (Exception e)
            {
                _logger.Error("Fail OnScreenChanged: {ErrorMessage}", e.Message);
            }
        }

        private void SavePluginState(PluginState pluginState)
        {
            try
            {
                // The file is overwritten on every save; any failure is logged with the exception
                // and doesn't reach the caller.
                var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "plugin_state.xml");
                var xml = pluginState.ToXml();
                File.WriteAllText(path, xml, Encoding.UTF8);
            }
            catch (Exception e)
            {
                _logger.Error(e,"Fail save plugin state: {ErrorMessage}", e.Message);
            }
        }
    }
}

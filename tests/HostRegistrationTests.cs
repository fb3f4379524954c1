/*
 * Builds containers through TestHost and checks how the SDK's registrations work with the host.
 * The checks cover the state handler, which saves the current screen to plugin_state.xml and
 * reports screen and order events, and the metric tags for terminal and user. They also cover the
 * fallback order for credentials, and workers and handlers joining the subscription that disposes
 * them. The last test shows payment and cheque processors being turned down by the host. Each test
 * gets its own host folder and log, and it judges results only by the files written there and the
 * lines in host.Log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Newtonsoft.Json.Linq;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Handlers;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Xunit;

namespace Plugin.Sdk.Tests
{
    public class HostRegistrationTests
    {
        [Fact]
        public void PluginStateHandler_SavesScreensAndReportsScreensAndOrders()
        {
            using var host = new TestHost();
            // The handler is given the test's subscription, which later ends its handling.
            using var container = host.Build(builder => builder.AddAndRegisterPluginStateHandler(host.Subscription));
            var stateFile = Path.Combine(host.Host.ConfigsDirectory, "plugin_state.xml");
            // A local function that reads the state file anew on each call, so every assert sees
            // the latest write.
            string SavedScreen() => File.ReadAllText(stateFile).GetObjectFromXml<PluginStateHandler.PluginState>().CurrentScreen;

            // Resolving the handler is enough to save the starting screen, LockScreen, before any
            // change; this save reports no event, as the event list below shows.
            container.Resolve<PluginStateHandler>();
            Assert.Equal("LockScreen", SavedScreen());

            // The saved name is the screen's class name.
            host.Host.ChangeScreen(new OrderEditScreen());
            Assert.Equal("OrderEditScreen", SavedScreen());

            // A screen that implements IUnknownScreen is not saved, so the previous name stays.
            host.Host.ChangeScreen(new HiddenScreen());
            Assert.Equal("OrderEditScreen", SavedScreen());

            // Order with status Bill, 2 items and 1 payment. It yields the key ORDER_UPDATED_BILL,
            // from the event type plus the status, and custom data that carries the status and
            // both counts.
            host.Host.ChangeOrder(EntityEventType.Updated, new Order(OrderStatus.Bill, 2, 1));
            var events = ReadEvents(host);
            Assert.Equal(new[] { "OPEN_ORDER_EDIT_SCREEN", "ORDER_UPDATED_BILL" }, events.Select(e => e.Key));
            Assert.Equal("{\"Status\":\"Bill\",\"ItemsCount\":2,\"PaymentsCount\":1}",
                events[1].Meta["CustomData"].ToString(Newtonsoft.Json.Formatting.None));

            // The handler is tied to the subscription: disposing it ends the handling.
            host.Subscription.Dispose();
            // After the subscription is disposed, this change is ignored, so the file still names
            // OrderEditScreen.
            host.Host.ChangeScreen(new LockScreen());
            Assert.Equal("OrderEditScreen", SavedScreen());
        }

        [Fact]
        public void PluginMetricService_TagsEventsWithTerminalAndUser()
        {
            using var host = new TestHost();
            using var container = host.Build();
            var metrics = container.Resolve<IPluginMetricService>();

            // The name is reported as an upper-case key with words joined by underscores: "Open
            // OrderEditScreen" becomes OPEN_ORDER_EDIT_SCREEN.
            metrics.ReportEvent("Open OrderEditScreen");
            // With no current user, the next event's IikoUser tag is JSON null, while the terminal
            // tag stays.
            host.Host.User = null;
            metrics.ReportEvent("Close");

            var events = ReadEvents(host);
            Assert.Equal(new[] { "OPEN_ORDER_EDIT_SCREEN", "CLOSE" }, events.Select(e => e.Key));
            Assert.Equal(host.Host.Terminal.Id, events[0].Meta["IikoTerminal"]["Id"].ToObject<Guid>());
            Assert.Equal("Terminal 1", (string)events[0].Meta["IikoTerminal"]["Name"]);
            Assert.Equal("Cashier", (string)events[0].Meta["IikoUser"]["Name"]);
            Assert.Equal(JTokenType.Null, events[1].Meta["IikoUser"].Type);
        }

        [Fact]
        public void Credentials_ComeFromThePinThenTheDefaultsThenNone()
        {
            using var host = new TestHost();
            using var container = host.Build();
            // Default credentials that carry no user, so they can be told apart from the pin
            // result.
            var defaults = new FrontHost.UserCredentials(null);
            host.Host.DefaultCredentials = defaults;

            // The host's pin matches TestConstants.Pin, so credentials come from authentication by
            // pin and carry the host's user.
            var byPin = Assert.IsType<FrontHost.UserCredentials>(container.Resolve<ICredentials>());
            Assert.Same(host.Host.User, byPin.User);

            // A pin that no longer matches makes authentication fail, so the default credentials
            // are used. The same container gives the new answer, so ICredentials is worked out on
            // each resolve.
            host.Host.UserPin = "0000";
            Assert.Same(defaults, container.Resolve<ICredentials>());

            // With neither, the registration gives null, which Autofac refuses.
            host.Host.DefaultCredentials = null;
            // Both failed pin lookups, here and above, log the user-not-found error, so the count
            // is two; only the last resolve also fails on the defaults.
            Assert.Throws<Autofac.Core.DependencyResolutionException>(() => container.Resolve<ICredentials>());
            Assert.Equal(2, host.Log.Count(line => line.StartsWith("ERROR Не найден пользователь")));
            Assert.Single(host.Log, line => line.StartsWith("ERROR Не удалось применить стандартные Credentials"));
        }

        [Fact]
        public void WorkersAndHandlers_AreDisposedWithTheSubscription()
        {
            using var host = new TestHost();
            // Both calls scan the test assembly and tie what they find to the test's subscription.
            using var container = host.Build(builder => builder
                .AddAndRegisterWorkers(typeof(HostRegistrationTests).Assembly, host.Subscription)
                .AddAndRegisterHandlers(typeof(HostRegistrationTests).Assembly, host.Subscription));

            // Resolving is what adds a worker or handler to the subscription.
            var worker = container.Resolve<DisposableWorker>();
            var handler = container.Resolve<TestEventsHandler>();
            container.Resolve<PlainWorker>();

            // A worker that is not IDisposable cannot join the subscription; that is logged.
            Assert.Equal(2, host.Subscription.Count);
            Assert.Single(host.Log, line => line.StartsWith("ERROR "));
            Assert.DoesNotContain("INFO Worker \"PlainWorker\" was registered.", host.Log);

            host.Subscription.Dispose();
            Assert.True(worker.Disposed);
            Assert.True(handler.Disposed);
        }

        [Fact]
        public void PaymentAndChequeProcessors_AreRefusedByTheLicence()
        {
            using var host = new TestHost();
            using var container = host.Build(builder => builder
                .AddAndRegisterPaymentProcessors(typeof(HostRegistrationTests).Assembly, host.Subscription)
                .AddAndRegisterChequeTaskProcessor(typeof(HostRegistrationTests).Assembly, host.Subscription));

            container.Resolve<TestPaymentProcessor>();
            container.Resolve<TestChequeTaskProcessor>();

            Assert.Empty(host.Subscription);
            Assert.Contains("INFO Payment processor \"TestPaymentProcessor\" wasn't registered.", host.Log);
            Assert.Contains("INFO Cheque processor \"TestChequeTaskProcessor\" wasn't registered.", host.Log);
        }

        /// <summary>
        /// Each line of the events file is a key, a space and a JSON object. For example,
        /// ORDER_UPDATED_BILL {...} splits at the first space only, so spaces inside the JSON stay.
        /// </summary>
        private static List<(string Key, JObject Meta)> ReadEvents(TestHost host) =>
            File.ReadAllLines(host.EventsFile)
                .Select(line => line.Split(new[] { ' ' }, 2))
                .Select(parts => (parts[0], JObject.Parse(parts[1])))
                .ToList();

        private sealed class OrderEditScreen : IScreen { }
        private sealed class LockScreen : IScreen { }
        private sealed class HiddenScreen : IUnknownScreen { }

        /// <summary>
        /// Items and Payments are arrays of nulls of the given lengths, because only their counts
        /// are reported.
        /// </summary>
        private sealed class Order(OrderStatus status, int items, int payments) : IOrder
        {
            public OrderStatus Status => status;
            public IReadOnlyList<object> Items { get; } = new object[items];
            public IReadOnlyList<object> Payments { get; } = new object[payments];
        }
    }

    /// <summary>
    /// Dispose only sets the flag that the test checks.
    /// </summary>
    public sealed class DisposableWorker : IWorker, IDisposable
    {
        public bool Disposed { get; private set; }
        public void Dispose() => Disposed = true;
    }

    /// <summary>
    /// Implements IWorker without IDisposable, so it cannot join the subscription.
    /// </summary>
    public sealed class PlainWorker : IWorker { }

    public sealed class TestEventsHandler : IEventsHandler
    {
        public bool Disposed { get; private set; }
        public void Dispose() => Disposed = true;
    }

    public sealed class TestPaymentProcessor : IPaymentProcessor { }

    public sealed class TestChequeTaskProcessor : IChequeTaskProcessor { }
}

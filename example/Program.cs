/*
 * Runs a plugin against FrontHost. The host is set up in a temp folder with a terminal and a
 * signed-in user, then installed. While an ExamplePlugin is alive, the host reports a screen
 * change and a new order. Once the plugin is disposed, the program prints the state file and the
 * metric events file to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Screens;

namespace Plugin.Sdk.Example
{
    /// <summary>
    /// Does what the host does with a plugin, with the host stand-in of stubs/Resto.Front.Api.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var folder = Path.Combine(Path.GetTempPath(), "plugin-sdk-example");
            // The folder name is fixed, so every run writes into the same place.
            var host = new FrontHost(Path.Combine(folder, "configs"), Path.Combine(folder, "data"), new Terminal(Guid.NewGuid(), "Example terminal"))
            {
                // UserPin equals ExampleConstants.Pin, the pin the plugin authenticates with, so
                // authentication by pin finds this user.
                User = new User(Guid.NewGuid(), "Cashier"),
                UserPin = ExampleConstants.Pin
            };
            // Install must come first, because it fills PluginContext, which the plugin is handed.
            host.Install();

            // Leaving the using block disposes the plugin before its files are read below.
            using (new ExamplePlugin())
            {
                host.ChangeScreen(new OrderEditScreen());
                host.ChangeOrder(EntityEventType.Created, new Order());
            }

            Console.WriteLine(File.ReadAllText(Path.Combine(host.ConfigsDirectory, "plugin_state.xml")));
            Console.WriteLine(File.ReadAllText(Path.Combine(host.DataDirectory, Yandex.Metrica.YandexMetrica.EventsFileName)));
        }

        private sealed class OrderEditScreen : IScreen
        {
        }

        private sealed class Order : IOrder
        {
            public OrderStatus Status => OrderStatus.New;
            public IReadOnlyList<object> Items { get; } = new object[] { "Soup" };
            public IReadOnlyList<object> Payments { get; } = new object[0];
        }
    }

    public sealed class ExamplePlugin : EntryPointWpfV8<ExampleRegistrations, ExampleConstants>
    {
    }

    public sealed class ExampleRegistrations : Plugin.Sdk.Interfaces.IFrontPlugin
    {
        /// <summary>
        /// Adds no registrations of its own, so only the SDK's registrations apply.
        /// </summary>
        public void Configuration(ContainerBuilder builder)
        {
        }
    }

    public sealed class ExampleConstants : IGeneralConstantsService
    {
        public const string Pin = "1234";

        public string IikoUserPin => Pin;
        public string AppMetricaToken => "example-token";
    }
}

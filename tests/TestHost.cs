/*
 * Gives each test a FrontHost, installed in its own temp folder, that the SDK's services read
 * through PluginContext. It also gives a logger whose lines collect in Log. Build makes a
 * container with the host registrations, the test constants, the logger and metrics; a test can
 * add its own registrations through its configure callback. Dispose ends the subscription and
 * deletes the folder. Installing a host fills the static PluginContext, so the assembly runs its
 * tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using Autofac;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.LogEventSinks;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Sdk.Tests
{
    /// <summary>
    /// The host stand-in installed in a folder of its own, and a Serilog logger that writes through
    /// CustomSink into <see cref="Log"/>, as the plugin's start joins them.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        /// <summary>
        /// Both the host's UserPin and TestConstants use this pin, so authentication by pin
        /// succeeds unless a test changes the host's pin.
        /// </summary>
        public const string Pin = "1234";

        /// <summary>
        /// A new folder for each instance keeps the files of one test away from another's.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "plugin-sdk-" + Guid.NewGuid().ToString("N"));

        public TestHost()
        {
            Host = new FrontHost(Path.Combine(_directory, "configs"), Path.Combine(_directory, "data"), new Terminal(Guid.NewGuid(), "Terminal 1"))
            {
                User = new User(Guid.NewGuid(), "Cashier"),
                UserPin = Pin
            };
            Host.Install();
            // Errors, warnings and information are stored with an ERROR, WARN or INFO prefix.
            // Verbose, debug and fatal lines are stored as the sink gives them.
            Logger = new LoggerConfiguration().MinimumLevel.Verbose()
                .WriteTo.Sink(new CustomSink(null, (message, _) => Log.Add("ERROR " + message), message => Log.Add("WARN " + message),
                    message => Log.Add("INFO " + message), Log.Add, Log.Add, Log.Add))
                .CreateLogger();
        }

        public FrontHost Host { get; }
        public List<string> Log { get; } = new List<string>();
        public ILogger Logger { get; }
        public CompositeDisposable Subscription { get; } = new CompositeDisposable();

        public string EventsFile => Path.Combine(Host.DataDirectory, Yandex.Metrica.YandexMetrica.EventsFileName);

        /// <summary>What the plugin's start registers, less the WPF services, which Mono cannot load.</summary>
        public IContainer Build(Action<ContainerBuilder> configure = null)
        {
            var builder = new ContainerBuilder()
                .AddIiko()
                .AddGeneralConstantsService<TestConstants>();
            builder.RegisterInstance(Logger).As<ILogger>();
            builder.RegisterType<PluginMetricService>().As<IPluginMetricService>().SingleInstance();
            // Runs after the base registrations, so a test can add registrations or replace them.
            configure?.Invoke(builder);
            return builder.Build();
        }

        /// <summary>A cache of its own: CachingService's default provider is shared by the process.</summary>
        public static CachingService NewCache() => new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));

        public void Dispose()
        {
            Subscription.Dispose();
            // An IOException while deleting is ignored, so leftover files cannot fail a test that
            // passed.
            try { Directory.Delete(_directory, true); } catch (IOException) { }
        }
    }

    public sealed class TestConstants : IGeneralConstantsService
    {
        public string IikoUserPin => TestHost.Pin;
        public string AppMetricaToken => "test-token";
    }
}

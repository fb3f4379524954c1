/*
 * Checks storage helpers against real files in a TestHost folder. ToXml and GetObjectFromXml must
 * round-trip, and JSON must read back the same way. LocalCacheService must keep entries in a
 * database under the configs folder, keyed by key plus optional id. BaseConfigurationService must
 * pick the local file first, then a base file in the data folder, then its default. Whatever
 * source it uses is written to the configs folder, and each load or save is published to Changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Handlers;
using Plugin.Sdk.Services;
using Plugin.Sdk.V8.Services;
using Resto.Front.Api;
using Serilog;
using Xunit;

namespace Plugin.Sdk.Tests
{
    public class StorageTests
    {
        [Fact]
        public void ToXml_IsReadBackByGetObjectFromXml()
        {
            var xml = new PluginStateHandler.PluginState { CurrentScreen = "OrderEditScreen" }.ToXml();

            // The XML begins with a declaration that names UTF-8.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.Equal("OrderEditScreen", xml.GetObjectFromXml<PluginStateHandler.PluginState>().CurrentScreen);
            // The JSON text null gives a null object.
            Assert.Null("null".GetObjectFromJson<PluginStateHandler.PluginState>());
            Assert.Equal("A", "{\"CurrentScreen\":\"A\"}".GetObjectFromJson<PluginStateHandler.PluginState>().CurrentScreen);
        }

        [Fact]
        public void LocalCacheService_KeepsEntriesInTheHostsConfigsFolder()
        {
            using var host = new TestHost();
            var cache = new LocalCacheService(host.Logger);
            // InitializeDataBase must be called by hand here; in the container, the registration's
            // OnActivated does it.
            cache.InitializeDataBase();
            var id = Guid.NewGuid();

            cache.Insert("order", "plain");
            // The same key with an id is a separate entry from the one without.
            cache.Insert("order", 42, id);

            Assert.True(File.Exists(Path.Combine(host.Host.ConfigsDirectory, "LocalCacheData", "LocalCacheData.db")));
            Assert.Equal("plain", cache.Get<string>("order"));
            // Guid.Empty is the same as passing no id.
            Assert.Equal("plain", cache.Get<string>("order", Guid.Empty));
            Assert.Equal(42, cache.Get<int>("order", id));

            // A read of another type than was stored logs the error and gives default.
            Assert.Equal(0, cache.Get<int>("order"));
            Assert.Contains(host.Log, line => line.StartsWith("ERROR ") && line.Contains("\"order\""));

            // Remove without an id removes only the id-less entry; the entry with the id stays.
            cache.Remove("order");
            Assert.Null(cache.Get<string>("order"));
            Assert.Equal(42, cache.Get<int>("order", id));

            // Clear removes every entry, including those stored with an id.
            cache.Clear();
            Assert.Equal(0, cache.Get<int>("order", id));
        }

        [Fact]
        public void BaseConfigurationService_WritesDefaultReadsFileAndPublishesSaves()
        {
            using var host = new TestHost();
            var changes = new List<string>();
            var service = new TestConfigurationService(host);
            // The subscription is made before the first Get, so every publication is caught.
            service.Changed.Subscribe(config => changes.Add(config.Name));

            // No local file and no base file: the default is written to the configs folder.
            Assert.Equal("default", service.Get().Name);
            Assert.Equal("default", File.ReadAllText(service.ConfigPath).GetObjectFromXml<TestConfig>().Name);

            service.Save(new TestConfig { Name = "saved", Count = 2 });
            Assert.Equal(2, service.Get().Count);
            // The first Get and the Save each publish their config twice, as this list shows.
            Assert.Equal(new[] { "default", "default", "saved", "saved" }, changes);

            // The local file wins over the defaults.
            File.WriteAllText(service.ConfigPath, new TestConfig { Name = "edited", Count = 3 }.ToXml());
            // A new service has its own cache, so it reads the edited file instead of a cached
            // value.
            Assert.Equal("edited", new TestConfigurationService(host).Get().Name);

            // Without a local file, the base file is read and copied into the configs folder.
            File.Delete(service.ConfigPath);
            File.WriteAllText(service.BasePath, new TestConfig { Name = "base" }.ToXml());
            // The base file is used only because the local file was deleted above, and it is
            // copied into the configs folder.
            Assert.Equal("base", new TestConfigurationService(host).Get().Name);
            Assert.Equal("base", File.ReadAllText(service.ConfigPath).GetObjectFromXml<TestConfig>().Name);

            // A subclass that converts to another format saves in it too, so its file loads back.
            new TestConfigurationService(host, json: true).Save(new TestConfig { Name = "json" });
            Assert.Equal("json", new TestConfigurationService(host, json: true).Get().Name);
        }

        public class TestConfig
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Reads PluginContext.Integration, which TestHost fills when it is built, so a TestHost
        /// must exist first. Each instance gets a fresh cache from NewCache.
        /// </summary>
        private sealed class TestConfigurationService(TestHost host, bool json = false)
            : BaseConfigurationService<TestConfig>(PluginContext.Integration, new SdkAppCache(TestHost.NewCache(), host.Logger), host.Logger)
        {
            public string ConfigPath => GetConfigFilePath();
            /// <summary>
            /// The base file lies in the host's data folder, and GetBaseConfigFilePath returns this
            /// path.
            /// </summary>
            public string BasePath => Path.Combine(host.Host.DataDirectory, BaseConfigFileName);

            protected override string BaseConfigFileName => "test_base_config.xml";
            protected override string ConfigFileName => "test_config.xml";
            protected override TestConfig GetDefaultConfig() => new TestConfig { Name = "default", Count = 1 };
            protected override string GetBaseConfigFilePath() => BasePath;
            protected override string GetConfigAsString(TestConfig config) => json ? JsonConvert.SerializeObject(config) : base.GetConfigAsString(config);
            protected override TestConfig GetConfigAsObject(string config) => json ? config.GetObjectFromJson<TestConfig>() : base.GetConfigAsObject(config);
        }
    }
}

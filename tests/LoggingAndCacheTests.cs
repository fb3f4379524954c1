/*
 * Checks two logging pieces with a Serilog logger. CustomSink must hand each event level to its
 * own callback, in the order error, warning, information, verbose, debug, fatal after the first
 * argument. SdkAppCache must pass calls on to a LazyCache cache and log one INFO line per call,
 * giving the key, the short type name and, for lookups, whether the key was found.
 */
using System;
using System.Collections.Generic;
using LazyCache;
using Plugin.Sdk.LogEventSinks;
using Plugin.Sdk.Services;
using Serilog;
using Xunit;

namespace Plugin.Sdk.Tests
{
    public class LoggingAndCacheTests
    {
        [Fact]
        public void CustomSink_RoutesEachLevelToItsCallback()
        {
            var calls = new List<string>();
            Exception passed = null;
            // The minimum level is set to Verbose because Serilog's default is Information, which
            // would drop the Verbose and Debug events.
            var logger = new LoggerConfiguration().MinimumLevel.Verbose()
                .WriteTo.Sink(new CustomSink(null,
                    (message, exception) => { calls.Add("error:" + message); passed = exception; },
                    message => calls.Add("warning:" + message),
                    message => calls.Add("information:" + message),
                    message => calls.Add("verbose:" + message),
                    message => calls.Add("debug:" + message),
                    message => calls.Add("fatal:" + message)))
                .CreateLogger();
            var failure = new InvalidOperationException("boom");

            // The template is rendered before the callback sees it, so "v {N}" with 1 arrives as
            // "v 1".
            logger.Verbose("v {N}", 1);
            logger.Debug("d");
            logger.Information("i");
            logger.Warning("w");
            logger.Error(failure, "e");
            // The fatal callback takes only a message, so passed still holds the exception from
            // the error call.
            logger.Fatal(failure, "f");

            // Verbose, debug and fatal messages arrive with a [LEVEL] prefix; information, warning
            // and error messages arrive bare.
            Assert.Equal(new[] { "verbose:[VERBOSE] v 1", "debug:[DEBUG] d", "information:i", "warning:w", "error:e", "fatal:[FATAL] f" }, calls);
            Assert.Same(failure, passed);
        }

        [Fact]
        public void SdkAppCache_PassesCallsToTheCacheAndLogsEach()
        {
            using var host = new TestHost();
            // A cache of its own, so keys from other tests cannot leak in.
            var cache = new SdkAppCache(TestHost.NewCache(), host.Logger);
            var factoryRuns = 0;

            Assert.Equal(1, cache.GetOrAdd("lazy", () => ++factoryRuns));
            // The key already holds 1, so the factory is not run again and factoryRuns stays 1.
            Assert.Equal(1, cache.GetOrAdd("lazy", () => ++factoryRuns));
            cache.Add("key", 5);
            Assert.True(cache.TryGetValue<int>("key", out var value));
            cache.Remove("key");
            Assert.False(cache.TryGetValue<int>("key", out _));

            Assert.Equal(5, value);
            Assert.Equal(1, factoryRuns);
            // Both GetOrAdd calls are logged as GET_OR_ADD_WITH_POLICY, and Int32 is the short
            // type name of the value.
            Assert.Equal(new[]
            {
                "INFO Cache GET_OR_ADD_WITH_POLICY - Key: \"lazy\", Type: \"Int32\"",
                "INFO Cache GET_OR_ADD_WITH_POLICY - Key: \"lazy\", Type: \"Int32\"",
                "INFO Cache ADD - Key: \"key\", Type: \"Int32\"",
                "INFO Cache TRY_GET_VALUE - Key: \"key\", Type: \"Int32\", Found: True",
                "INFO Cache REMOVE - Key: \"key\"",
                "INFO Cache TRY_GET_VALUE - Key: \"key\", Type: \"Int32\", Found: False"
            }, host.Log);
        }
    }
}

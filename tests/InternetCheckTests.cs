/*
 * Checks both copies of the internet-connection attribute, the plug-in's and the core's, against a
 * ping host taken from an environment variable. The named fallback runs only when a connection is
 * required and the host cannot be reached. The overload that takes an object must run the named
 * method on that object. The variable is cleared at the end, whether or not the assertions pass.
 */
using System;
using Xunit;

namespace BlocksPattern.Tests
{
    public class InternetCheckTests
    {
        /// <summary>
        /// The subclasses name their own method as the fallback, so it runs on the attribute itself
        /// when CheckInternetConnection is called without an object.
        /// </summary>
        private class PluginCheck : BlocksPattern.Attributes.InternetConnectionCheckAttribute
        {
            public PluginCheck(bool required) : base(nameof(NoConnection), required) { }
            public bool Invoked { get; private set; }
            public void NoConnection() => Invoked = true;
        }

        private class CoreCheck : BlocksPatternCore.Attributes.InternetConnectionCheckAttribute
        {
            public CoreCheck(bool required) : base(nameof(NoConnection), required) { }
            public bool Invoked { get; private set; }
            public void NoConnection() => Invoked = true;
        }

        /// <summary>
        /// Counts its calls so that both attribute copies can be shown to invoke it once each.
        /// </summary>
        private class Decorated
        {
            public int Calls { get; private set; }
            public void NoConnection() => Calls++;
        }

        /// <summary>Whether each copy of the check invoked its fallback, with the ping host set as given.</summary>
        private static (bool Plugin, bool Core) Check(string pingHost, bool required)
        {
            // Both copies are checked right after the variable is set, so they see the same host.
            Environment.SetEnvironmentVariable("BLOCKSPATTERN_PING_HOST", pingHost);
            var plugin = new PluginCheck(required);
            var core = new CoreCheck(required);
            plugin.CheckInternetConnection();
            core.CheckInternetConnection();
            return (plugin.Invoked, core.Invoked);
        }

        [Fact]
        public void TheFallbackRunsOnlyWhenARequiredConnectionIsMissing()
        {
            try
            {
                // Loopback answers; "no host" cannot be reached; with required false nothing runs
                // even then.
                Assert.Equal((false, false), Check("127.0.0.1", required: true));
                Assert.Equal((true, true), Check("no host", required: true));
                Assert.Equal((false, false), Check("no host", required: false));

                // The action named for a method of the decorated class runs on the decorated object.
                var decorated = new Decorated();
                new BlocksPattern.Attributes.InternetConnectionCheckAttribute(nameof(Decorated.NoConnection)).CheckInternetConnection(decorated);
                new BlocksPatternCore.Attributes.InternetConnectionCheckAttribute(nameof(Decorated.NoConnection)).CheckInternetConnection(decorated);
                Assert.Equal(2, decorated.Calls);
            }
            finally
            {
                Environment.SetEnvironmentVariable("BLOCKSPATTERN_PING_HOST", null);
            }
        }
    }
}

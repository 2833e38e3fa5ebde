using System;
using System.Net.NetworkInformation;


namespace BlocksPatternCore.Attributes
{
    /// <summary>
    /// Attribute to indicate that a method requires an internet connection to run.
    /// </summary>
    /// <remarks>
    /// Calling <see cref="CheckInternetConnection"/> pings a public host and, when no connection
    /// is found and a connection is required, invokes the named action method by reflection.
    /// <br/>
    /// Example:
    /// <code>
    /// [InternetConnectionCheck(actionMethodName: "ActionIfNoInternet")]
    /// public void MyMethod()
    /// {
    /// }
    /// </code>
    /// </remarks>
    public class InternetConnectionCheckAttribute : Attribute
    {
        /// <summary>
        /// Gets a value indicating whether the method requires an internet connection to execute.
        /// </summary>
        public bool RequireInternetConnection { get; }
        /// <summary>
        /// When this is null or empty, a failed check invokes nothing.
        /// </summary>
        private string? _actionMethodName;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternetConnectionCheckAttribute"/> class.
        /// </summary>
        /// <param name="actionMethodName">
        /// The name of the method to invoke if the internet connection is not available.
        /// <br/>
        /// If this parameter is null or empty, or the method is not found, nothing is invoked.
        /// </param>
        /// <param name="requireInternetConnection">
        /// A boolean value indicating whether the method requires an internet connection.
        /// This is true by default.
        /// </param>
        public InternetConnectionCheckAttribute(string? actionMethodName = null, bool requireInternetConnection = true)
        {
            RequireInternetConnection = requireInternetConnection;
            _actionMethodName = actionMethodName;
        }

        /// <summary>
        /// Checks the internet connection status and executes the corresponding method if necessary.
        /// </summary>
        /// <remarks>
        /// If the internet connection is not available and
        /// the attribute specifies that an internet connection is required, this method will invoke the
        /// method specified in the attribute constructor using reflection. The method does not perform
        /// any action if the internet connection is available or if the attribute specifies that an internet
        /// connection is not required.
        /// </remarks>
        /// <param name="target">
        /// The decorated object, on which the method is looked up and invoked; the attribute itself when null.
        /// </param>
        public void CheckInternetConnection(object? target = null)
        {
            // When no connection is required, no ping is sent at all.
            if (RequireInternetConnection)
            {
                if (!IsInternetConnected())
                {
                    if (!string.IsNullOrEmpty(_actionMethodName))
                    {
                        // GetMethod finds only public methods and throws when the name is
                        // overloaded. The method is invoked with no arguments, so it must take no
                        // parameters. With a null target, the lookup is on this attribute's own
                        // type.
                        var method = (target ?? this).GetType().GetMethod(_actionMethodName);
                        method?.Invoke(target ?? this, null);
                    }
                }
            }
        }

        private static bool IsInternetConnected()
        {
            try
            {
                using var client = new Ping();
                // The BLOCKSPATTERN_PING_HOST environment variable overrides the default host. The
                // ping waits at most 3000 ms, and a host that does not answer ping counts as
                // offline.
                var reply = client.Send(Environment.GetEnvironmentVariable("BLOCKSPATTERN_PING_HOST") ?? "8.8.8.8", 3000);
                return reply.Status == IPStatus.Success;
            }
            catch
            {
                // Any failure, such as a bad host name, counts as no connection.
                return false;
            }
        }
    }
}

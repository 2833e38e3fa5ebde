/*
 * Pings a host and, only if the ping fails and an action name was given, invokes that
 * parameterless method by reflection on the target or on the attribute itself. The host comes from
 * BLOCKSPATTERN_PING_HOST, or a fixed address when the variable is unset, with a three-second
 * timeout.
 */
using System;
using System.Net.NetworkInformation;
using System.Reflection;

namespace BlocksPattern.Attributes
{
    public class InternetConnectionCheckAttribute : Attribute
    {
        private string _actionMethodName;
        public bool RequireInternetConnection { get; }

        public InternetConnectionCheckAttribute(string actionMethodName = null, bool requireInternetConnection = true)
        {
            RequireInternetConnection = requireInternetConnection;
            _actionMethodName = actionMethodName;
        }

        public void CheckInternetConnection(object target = null)
        {
            if (RequireInternetConnection)
            {
                if (!IsInternetConnected())
                {
                    if (!string.IsNullOrEmpty(_actionMethodName))
                    {
                        // With no target, the lookup uses the attribute's own type; GetMethod
                        // finds only public methods, and an unknown name yields null, so nothing
                        // is invoked.
                        MethodInfo action = (target ?? this).GetType().GetMethod(_actionMethodName);
                        action?.Invoke(target ?? this, null);
                    }
                }
            }
        }

        private static bool IsInternetConnected()
        {
            try
            {
                using (var ping = new Ping())
                {
                    var reply = ping.Send(Environment.GetEnvironmentVariable("BLOCKSPATTERN_PING_HOST") ?? "8.8.8.8", 3000);
                    return reply.Status == IPStatus.Success;
                }
            }
            catch
            {
                // Any ping exception counts as offline, so it can trigger the action.
                return false;
            }
        }
    }
}

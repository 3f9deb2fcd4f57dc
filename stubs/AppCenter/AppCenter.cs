// Stand-in for Microsoft.AppCenter (not served): starting the service with an app secret.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// There is no App Center server: Start keeps the secret and the services it starts, and
    /// nothing is ever sent.
    /// </summary>
    public static class AppCenter
    {
        private static readonly object Lock = new object();
        private static readonly HashSet<Type> Started = new HashSet<Type>();

        internal static string AppSecret { get; private set; }

        public static bool IsNetworkRequestsAllowed { get; set; } = true;

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Lock)
            {
                AppSecret = appSecret;
                Started.UnionWith(services);
            }
        }

        internal static bool IsStarted(Type service)
        {
            lock (Lock)
            {
                return Started.Contains(service);
            }
        }
    }
}

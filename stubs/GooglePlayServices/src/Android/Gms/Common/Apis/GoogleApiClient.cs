// Stand-in for Google Play services (not served): Android.Gms.Common.Apis.GoogleApiClient, a connection to Play services APIs.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Common.Apis
{
    public class GoogleApiClient : Java.Lang.Object
    {
        private readonly List<Api> _apis;

        private GoogleApiClient(List<Api> apis)
        {
            _apis = apis;
        }

        public bool IsConnected { get; private set; }

        public bool HasConnectedApi(Api api) => IsConnected && _apis.Contains(api);

        /// <summary>
        /// Connect takes effect at once here, with no connection callbacks, unlike Play services,
        /// where the client connects asynchronously and reports back through callbacks.
        /// </summary>
        public void Connect() => IsConnected = true;

        public void Disconnect() => IsConnected = false;

        public class Builder : Java.Lang.Object
        {
            private readonly List<Api> _apis = new List<Api>();

            public Builder(Context context)
            {
            }

            public Builder AddApi(Api api)
            {
                _apis.Add(api);
                return this;
            }

            public GoogleApiClient Build() => new GoogleApiClient(new List<Api>(_apis));
        }
    }

    /// <summary>
    /// One of the Play services APIs.
    /// </summary>
    public sealed class Api : Java.Lang.Object
    {
        public Api(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

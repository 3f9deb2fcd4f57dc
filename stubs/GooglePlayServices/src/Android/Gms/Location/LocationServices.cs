// Stand-in for Google Play services (not served): Android.Gms.Location location settings: LocationServices, LocationRequest, LocationSettingsRequest and the check of them.
using System.Threading.Tasks;
using Android.Gms.Common.Apis;

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static Api API { get; } = new Api("LocationServices.API");

        public static ISettingsApi SettingsApi { get; } = new SettingsApiImpl();

        /// <summary>
        /// The host's location is on (see the location plugins), so every request's settings are met.
        /// </summary>
        private sealed class SettingsApiImpl : ISettingsApi
        {
            /// <summary>
            /// The request is ignored here: the status is Success whenever the client is connected
            /// with API, else ApiNotConnected, and never ResolutionRequired, unlike Play services,
            /// which checks the device's location settings against the request.
            /// </summary>
            public Task<LocationSettingsResult> CheckLocationSettingsAsync(GoogleApiClient client, LocationSettingsRequest locationSettingsRequest) =>
                Task.FromResult(new LocationSettingsResult(new Statuses(client.HasConnectedApi(API) ? LocationSettingsStatusCodes.Success : CommonStatusCodes.ApiNotConnected)));
        }
    }

    public interface ISettingsApi
    {
        Task<LocationSettingsResult> CheckLocationSettingsAsync(GoogleApiClient client, LocationSettingsRequest locationSettingsRequest);
    }

    public sealed class LocationSettingsResult : Java.Lang.Object
    {
        internal LocationSettingsResult(Statuses status)
        {
            Status = status;
        }

        public Statuses Status { get; }
    }

    public static class LocationSettingsStatusCodes
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
        public const int SettingsChangeUnavailable = 8502;
    }

    public static class CommonStatusCodes
    {
        public const int ApiNotConnected = 17;
    }

    public sealed class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;

        private LocationRequest()
        {
        }

        public int Priority { get; private set; } = PriorityBalancedPowerAccuracy;

        public long Interval { get; private set; } = 3600000;

        public long FastestInterval { get; private set; } = 600000;

        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetPriority(int priority)
        {
            Priority = priority;
            return this;
        }

        /// <summary>
        /// FastestInterval stays as it was here, unlike Play services, where a fastest interval
        /// never set explicitly becomes a sixth of the new interval.
        /// </summary>
        public LocationRequest SetInterval(long millis)
        {
            Interval = millis;
            return this;
        }

        public LocationRequest SetFastestInterval(long millis)
        {
            FastestInterval = millis;
            return this;
        }
    }

    public sealed class LocationSettingsRequest : Java.Lang.Object
    {
        private LocationSettingsRequest(System.Collections.Generic.List<LocationRequest> requests, bool alwaysShow)
        {
            Requests = requests;
            AlwaysShow = alwaysShow;
        }

        public System.Collections.Generic.IReadOnlyList<LocationRequest> Requests { get; }

        public bool AlwaysShow { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly System.Collections.Generic.List<LocationRequest> _requests = new System.Collections.Generic.List<LocationRequest>();
            private bool _alwaysShow;

            public Builder AddLocationRequest(LocationRequest request)
            {
                _requests.Add(request);
                return this;
            }

            public Builder SetAlwaysShow(bool show)
            {
                _alwaysShow = show;
                return this;
            }

            public LocationSettingsRequest Build() => new LocationSettingsRequest(new System.Collections.Generic.List<LocationRequest>(_requests), _alwaysShow);
        }
    }
}

using System;
using Newtonsoft.Json;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// The access token the cloud service hands out for a licence, with the refresh token that
    /// renews it.
    /// </summary>
    public class Token
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>Expired by this device's clock.</summary>
        [JsonIgnore]
        public bool IsExpired => IsTokenExpired(DateTime.UtcNow);

        /// <summary>Expired at the given UTC time (for example the service's clock).</summary>
        public bool IsTokenExpired(DateTime utcNow)
        {
            return ExpirationDate <= new DateTimeOffset(DateTime.SpecifyKind(utcNow, DateTimeKind.Utc));
        }
    }
}

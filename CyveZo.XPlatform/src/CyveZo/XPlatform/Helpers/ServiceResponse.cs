using System.Collections.Generic;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// The service's answer to a call that returns no data: the HTTP status and the messages
    /// (error code to text) the service sent with it.
    /// </summary>
    public class ServiceResponse
    {
        /// <summary>HTTP status code of the exchange.</summary>
        public int Status { get; set; }

        /// <summary>Messages keyed by code, for example "SEC_05".</summary>
        public Dictionary<string, string> Messages { get; set; }

        /// <summary>True for a 2xx status.</summary>
        public bool IsSuccess()
        {
            return Status >= 200 && Status < 300;
        }
    }
}

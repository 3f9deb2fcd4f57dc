using System;
using System.Collections.Generic;
using System.Net;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// A call to the cloud service failed: the HTTP status and the error codes the service sent.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(HttpStatusCode statusCode, string message, IDictionary<string, string> errors = null, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Errors = errors;
        }

        /// <summary>HTTP status of the failed exchange.</summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>Error code to message, as sent by the service; null when it sent none.</summary>
        public IDictionary<string, string> Errors { get; }
    }
}

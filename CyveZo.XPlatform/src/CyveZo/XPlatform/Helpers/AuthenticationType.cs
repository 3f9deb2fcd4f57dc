namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// How the token handed to <see cref="HttpHelperMethods"/> travels with a request. None is the
    /// default, so a request made with <c>default(AuthenticationType)</c> is unauthenticated.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>No Authorization header.</summary>
        None = 0,

        /// <summary>"Basic" with the token as given (already Base64).</summary>
        Basic,

        /// <summary>The cloud service's own "GNOS" scheme with the access token.</summary>
        GNOS,

        /// <summary>"Bearer" with the access token (rendezvous, transducer, self fitting).</summary>
        Standard,
    }
}

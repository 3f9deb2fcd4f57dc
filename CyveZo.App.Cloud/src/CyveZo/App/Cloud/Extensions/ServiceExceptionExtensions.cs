/*
 * Turns a ServiceException into something throwable. An error key that parses as an integer
 * defined in ConsentState becomes a ConsentException; otherwise a plain Exception wraps the
 * service exception, with its errors formatted one per line as the message.
 */
using System;
using System.Text;
using Model.Consent;
using CyveZo.XPlatform.Helpers;

namespace Cloud.Extensions
{
    internal static class ServiceExceptionExtensions
    {
        public static ConsentException ToConsentException(this ServiceException ex)
        {
            if (ex?.Errors == null)
            {
                return null;
            }

            foreach (var error in ex.Errors)
            {
                // The first qualifying key wins; for example, key "3" yields
                // ConsentException((ConsentState)3) if 3 is defined, while keys such as "abc" are
                // skipped.
                if (int.TryParse(error.Key, out var value) && Enum.IsDefined(typeof(ConsentState), value))
                {
                    return new ConsentException((ConsentState)value);
                }
            }

            return null;
        }

        public static string ToFormattedMessage(this ServiceException svcEx)
        {
            var sb = new StringBuilder();

            if (svcEx.Errors != null)
            {
                foreach (var kvp in svcEx.Errors)
                {
                    // Each error becomes a line such as "key" : "value"; with no errors, the
                    // message is an empty string.
                    sb.AppendFormat("\"{0}\" : \"{1}\"{2}", kvp.Key, kvp.Value, Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        public static Exception CreateThrowableFromServiceException(this ServiceException svcEx)
        {
            var consentException = ServiceExceptionExtensions.ToConsentException(svcEx);
            if (consentException != null)
            {
                return consentException;
            }

            return new Exception(svcEx.ToFormattedMessage(), svcEx);
        }
    }
}

/*
 * Maps each of the four cloud-library RSRStatus values to the same-named member of the unqualified
 * RSRStatus type. Any other value throws ArgumentOutOfRangeException naming the status parameter.
 */
using System;
using CyveZo.XPlatform.CloudCommonData;

namespace Cloud.Extensions
{
    internal static class RemoteServiceRequestStatusExtensions
    {
        public static RSRStatus ToRSRStatus(this CyveZo.XPlatform.CloudCommonData.RSRStatus status)
        {
            switch (status)
            {
                case CyveZo.XPlatform.CloudCommonData.RSRStatus.Closed:
                    return RSRStatus.Closed;
                case CyveZo.XPlatform.CloudCommonData.RSRStatus.Failed:
                    return RSRStatus.Failed;
                case CyveZo.XPlatform.CloudCommonData.RSRStatus.Sent:
                    return RSRStatus.Sent;
                case CyveZo.XPlatform.CloudCommonData.RSRStatus.Undefined:
                    return RSRStatus.Undefined;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), "Enum value not supported");
            }
        }
    }
}

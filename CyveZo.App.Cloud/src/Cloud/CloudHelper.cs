/*
 * Builds the package records the app sends to the cloud for one hearing instrument. Both factory
 * methods copy the same identity and session fields from a HearingInstrumentDataModel, tag the
 * record as "App Generated" and attach the caller's mobile device id, type and payload.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    internal static class CloudHelper
    {      
        /// <summary>
        /// Creates a remote content package; the CDI, FDI and FSW versions are copied straight from
        /// the instrument model, and the payload string is stored unchanged.
        /// </summary>
        internal static RemoteContentPackageData CreateRemoteContentPackageData(HearingInstrumentDataModel hi, string mobileDeviceId, RemotePackageDataTypeContent contentType, string payload)
        {
            return new RemoteContentPackageData
            {
                HearingInstrumentID = hi.HIID,
                BleAddress = hi.BTAddress,
                Description = "App Generated",
                FittingSessionID = hi.LastFittedID,
                RemoteContentType = contentType,
                PayLoadContent = payload,
                MobileDeviceID = mobileDeviceId,
                Side = hi.EarSide,
                CDIVersion = hi.CDIVersion,
                FDIVersion = hi.FDIVersion,
                FSWVersion = hi.FSWVersion,
            };
        }

        /// <summary>
        /// Creates a remote service request package whose type is an RSR type rather than a content
        /// type.
        /// </summary>
        internal static RemoteServiceRequestPackageData CreateRemoteServiceRequestPackageData(HearingInstrumentDataModel hi, string mobileDeviceId, RemotePackageDataTypeRSR contentType, string payload)
        {
            return new RemoteServiceRequestPackageData
            {
                HearingInstrumentID = hi.HIID,
                BleAddress = hi.BTAddress,
                Description = "App Generated",
                FittingSessionID = hi.LastFittedID,
                RsrType = contentType,
                MobileDeviceID = mobileDeviceId,
                Side = hi.EarSide,
                CDIVersion = Model.HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion),
                FDIVersion = Model.HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion),
                FSWVersion = hi.FSWVersion,
                PayLoadContent = payload
            };
        }
    }
}

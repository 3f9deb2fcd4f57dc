/*
 * Provides static factories that turn one hearing-instrument model, a mobile device ID, a type
 * value and a payload into a package entry for one of three package kinds: remote content, remote
 * service request or remote fine tuning. Each factory copies the same instrument fields into the
 * entry and sets the fixed description "App Generated". The fields are the instrument ID, the
 * Bluetooth address, the last fitted ID as FittingSessionID, the ear side, the FSW version and the
 * device name. The factories differ only in the entry type and in the property that receives the
 * type value. None checks hi for null, so a null model throws a NullReferenceException on its
 * first field access.
 */
using Newtonsoft.Json;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models.Metrics;
using CyveZo.App.Cloud.Extensions;

namespace CyveZo.App.Cloud
{
    internal static class CloudHelper
    {
        /// <summary>
        /// contentType lands in RemoteContentType; the payload string is stored as given.
        /// </summary>
        internal static RemoteContentPackageData CreateRemoteContentPackageData(HearingInstrumentDataModel hi, string mobileDeviceId, RemotePackageDataTypeContent contentType, string payload)
        {
            var rcd = new RemoteContentPackageData();
            rcd.HearingInstrumentID = hi.HIID;
            rcd.BleAddress = hi.BTAddress;
            rcd.Description = "App Generated";
            // LastFittedID becomes the per-entry FittingSessionID, linking the entry to the
            // instrument's most recent fitting.
            rcd.FittingSessionID = hi.LastFittedID;
            rcd.RemoteContentType = contentType;
            rcd.PayLoadContent = payload;
            rcd.MobileDeviceID = mobileDeviceId;
            rcd.Side = hi.EarSide;
            // CDIVersion and FDIVersion are both filled from the same formatted FirmwareVersion.
            rcd.CDIVersion = HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion);
            rcd.FDIVersion = HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion);
            rcd.FSWVersion = hi.FSWVersion;
            rcd.DeviceName = hi.DeviceName;
            return rcd;
        }

        /// <summary>
        /// contentType lands in RsrType; the rest of the mapping matches the other two factories.
        /// </summary>
        internal static RemoteServiceRequestPackageData CreateRemoteServiceRequestPackageData(HearingInstrumentDataModel hi, string mobileDeviceId, RemotePackageDataTypeRSR contentType, string payload)
        {
            var rsrd = new RemoteServiceRequestPackageData();
            rsrd.HearingInstrumentID = hi.HIID;
            rsrd.BleAddress = hi.BTAddress;
            rsrd.Description = "App Generated";
            rsrd.FittingSessionID = hi.LastFittedID;
            rsrd.RsrType = contentType;
            rsrd.MobileDeviceID = mobileDeviceId;
            rsrd.Side = hi.EarSide;
            rsrd.CDIVersion = HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion);
            rsrd.FDIVersion = HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion);
            rsrd.FSWVersion = hi.FSWVersion;
            rsrd.PayLoadContent = payload;
            rsrd.DeviceName = hi.DeviceName;
            return rsrd;
        }

        /// <summary>
        /// CloudHearingProfileUpload calls this once for each side; contentType lands in RftType.
        /// </summary>
        internal static RemoteFineTuningPackageData CreateRemoteFineTuningPackageData(HearingInstrumentDataModel hi, string mobileDeviceId, RemotePackageDataTypeRFT contentType, string payload)
        {
            var rft = new RemoteFineTuningPackageData();
            rft.HearingInstrumentID = hi.HIID;
            rft.BleAddress = hi.BTAddress;
            rft.Description = "App Generated";
            rft.FittingSessionID = hi.LastFittedID;
            rft.RftType = contentType;
            rft.MobileDeviceID = mobileDeviceId;
            rft.Side = hi.EarSide;
            rft.CDIVersion = HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion);
            rft.FDIVersion = HearingInstrumentInfo.GetFormattedFirmwareVersion(hi.FirmwareVersion);
            rft.FSWVersion = hi.FSWVersion;
            rft.PayLoadContent = payload;
            rft.DeviceName = hi.DeviceName;
            return rft;
        }
    }
}

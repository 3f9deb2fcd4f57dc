/*
 * Decides whether a remote fine-tuning package may be applied to a hearing instrument. The
 * overload that takes package data compares only the major firmware versions. The overload that
 * takes the cloud data model first picks the package entry for the instrument's ear side. It then
 * requires both equal major versions and the same platform, read from the two device names.
 * Version strings are parsed with Version.Parse, which throws on malformed input.
 */
using System;
using System.Linq;
using CyveZo.App.Common.Logging;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.App.Model
{
    public class RftPackageChecker
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RftPackageChecker>();

        public static bool CanApplyRft(IHearingInstrument hearingInstrument, RemoteFineTuningPackageData remoteFineTuningPackageData)
        {
            // Null arguments raise NullReferenceException with a message, so callers must catch
            // that type rather than ArgumentNullException.
            if (hearingInstrument == null) throw new System.NullReferenceException("hearingInstrument can't be null");
            if (remoteFineTuningPackageData == null) throw new System.NullReferenceException("remoteFineTuningPackageData can't be null");

            logger.Trace($"CanApplyRft: Parsing {hearingInstrument.Info.FirmwareRevision} to get hiFirmwareVersion");
            // Firmware revision strings are converted by HearingInstrumentInfo.GetTDIVersion.
            var hiFirmwareVersion = HearingInstrumentInfo.GetTDIVersion(hearingInstrument.Info.FirmwareRevision);

            logger.Trace($"CanApplyRft: Parsing {remoteFineTuningPackageData.CDIVersion} to get rftFirmwareVersion");
            // Device names are not compared in this overload.
            return !AnyMajorRFTVersionBlockers(
                rftFirmwareVersion: System.Version.Parse(remoteFineTuningPackageData.CDIVersion),
                hiFirmwareVersion: hiFirmwareVersion);
        }

        public static bool CanApplyRft(IHearingInstrument hearingInstrument, CyveZo.XPlatform.CloudCommonData.Models.RemoteFineTuningDataModel remoteFineTuningData)
        {
            if (hearingInstrument == null) throw new System.NullReferenceException("hearingInstrument can't be null");
            if (remoteFineTuningData == null) throw new System.NullReferenceException("remoteFineTuningData can't be null");
            // The lambda maps the side for each element, so an unmapped side throws only if the
            // list has entries; a null or empty list, or no match, leads to the exception below.
            var rftHearingInstrument = remoteFineTuningData.HearingInstruments?.Where(x => x.EarSide == ToEarSide(hearingInstrument.Side)).FirstOrDefault();
            if (rftHearingInstrument == null)
            {
                throw new NullReferenceException("The corresponding hearing instrument must be present on remoteFineTuningData.");
            }

            logger.Trace($"CanApplyRft: Parsing {hearingInstrument.Info.FirmwareRevision} to get hiFirmwareVersion");
            var hiFirmwareVersion = HearingInstrumentInfo.GetTDIVersion(hearingInstrument.Info.FirmwareRevision);

            logger.Trace($"CanApplyRft: Parsing {rftHearingInstrument.CDIVersion} to get rftFirmwareVersion");
            return CanApplyRft(
                rftFirmwareVersion: System.Version.Parse(rftHearingInstrument.CDIVersion),
                hiFirmwareVersion: hiFirmwareVersion,
                rftDeviceName: rftHearingInstrument.DeviceName,
                hiDeviceName: hearingInstrument.Info.DeviceName);
        }

        /// <summary>
        /// Device names are passed unparsed and are compared only by the platform their
        /// ProductInformation reports.
        /// </summary>
        private static bool CanApplyRft(System.Version rftFirmwareVersion, System.Version hiFirmwareVersion, string rftDeviceName, string hiDeviceName)
        {
            logger.Trace($"CanApplyRft: HI  | {hiFirmwareVersion} | {hiDeviceName}");
            logger.Trace($"CanApplyRft: RFT | {rftFirmwareVersion} | {rftDeviceName}");

            var isBlocked = AnyMajorRFTVersionBlockers(rftFirmwareVersion, hiFirmwareVersion);
            var isSamePlatform = IsSamePlatform(rftDeviceName, hiDeviceName);
            logger.Trace($"CanApplyRft: rftFirmwareVersion = {rftFirmwareVersion}, hiFirmwareVersion = {hiFirmwareVersion}, " +
                $"rftDeviceName = {rftDeviceName}, hiDeviceName = {hiDeviceName}, " +
                $"isBlocked = {isBlocked}, isSamePlatform = {isSamePlatform}");

            // Both conditions must hold: a matching major version and a matching platform.
            return (!isBlocked) && (isSamePlatform);
        }

        /// <summary>
        /// String form: blocked exactly when TDIMajorAreEqual reports the majors differ.
        /// </summary>
        public static bool AnyMajorRFTVersionBlockers(string rftFirmwareRevision, string hiFirmwareRevision)
        {
            var result = !HearingInstrumentInfo.TDIMajorAreEqual(rftFirmwareRevision, hiFirmwareRevision);
            logger.Trace($"AnyMajorRFTVersionBlockers: {result}");
            return result;
        }

        public static bool AnyMajorRFTVersionBlockers(System.Version rftFirmwareVersion, System.Version hiFirmwareVersion)
        {
            // A null hi version counts as a blocker because null never equals an int; 4.2 against
            // 4.0 gives false, and 5.0 against 4.9 gives true. rftFirmwareVersion must not be
            // null.
            var result = rftFirmwareVersion.Major != hiFirmwareVersion?.Major;
            logger.Trace($"AnyMajorRFTVersionBlockers: {result}");
            return result;
        }

        /// <summary>
        /// Two names count as the same platform when the Platform values that ProductInformation
        /// reports are equal.
        /// </summary>
        private static bool IsSamePlatform(string deviceName1, string deviceName2)
        {
            var productInfo1 = new ProductInformation(deviceName1);
            var productInfo2 = new ProductInformation(deviceName2);
            logger.Trace($"IsSamePlatform: comparing {productInfo1.Platform} to {productInfo2.Platform}");
            return productInfo1.Platform == productInfo2.Platform;
        }

        /// <summary>
        /// Only Left and Right are mapped; any other side throws NotImplementedException.
        /// </summary>
        private static XPlatform.Common.EarSide ToEarSide(HearingInstrumentSide side)
        {
            switch (side)
            {
                case HearingInstrumentSide.Left:
                    return XPlatform.Common.EarSide.Left;
                case HearingInstrumentSide.Right:
                    return XPlatform.Common.EarSide.Right;
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}

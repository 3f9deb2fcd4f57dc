/*
 * Decides whether a remote fine tuning package fits a hearing instrument by comparing versions and
 * device names. The overload taking package data only requires the major of its CDIVersion to
 * equal the instrument's firmware major. The overload taking the whole data model first picks the
 * package for the instrument's ear side, then also requires both device names to give the same
 * platform. Null arguments and a missing package are reported as NullReferenceException, and a
 * malformed CDIVersion makes Version.Parse throw.
 */
using System;
using System.Linq;
using Common.Logging;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using EarSide = CyveZo.XPlatform.Common.EarSide;

namespace Model
{
    /// <summary>
    /// Checker for showing whether a hearing instrument can accept some RFT assignment.
    /// </summary>
    public class RftPackageChecker
    {
        #region Static

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RftPackageChecker>();

        public static bool CanApplyRft(
            IHearingInstrument hearingInstrument,
            RemoteFineTuningPackageData remoteFineTuningPackageData)
        {
            if (hearingInstrument == null)
            {
                throw new NullReferenceException($"{nameof(hearingInstrument)} can't be null");
            }

            if (remoteFineTuningPackageData == null)
            {
                throw new NullReferenceException($"{nameof(remoteFineTuningPackageData)} can't be null");
            }

            logger.Trace($"{nameof(CanApplyRft)}: Parsing {hearingInstrument.Info.FirmwareRevision} to get hiFirmwareVersion");

            var hiFirmwareVersion = HearingInstrumentInfo.GetTDIVersion(hearingInstrument.Info.FirmwareRevision);

            logger.Trace($"{nameof(CanApplyRft)}: Parsing {remoteFineTuningPackageData.CDIVersion} to get rftFirmwareVersion");
            // Version.Parse needs at least a major and a minor part, e.g. "2.1"; a single number,
            // null or malformed text throws rather than giving false.
            var rftFirmwareVersion = Version.Parse(remoteFineTuningPackageData.CDIVersion);

            // For V2 Data Format the CDI Version replaces the HA TDI type.
            return !AnyMajorRFTVersionBlockers(rftFirmwareVersion, hiFirmwareVersion);
        }

        public static bool CanApplyRft(
            IHearingInstrument hearingInstrument,
            RemoteFineTuningDataModel remoteFineTuningData)
        {
            // Same null rules as the package overload; this path adds the ear side lookup and the
            // platform check.
            if (hearingInstrument == null)
            {
                throw new NullReferenceException($"{nameof(hearingInstrument)} can't be null");
            }

            if (remoteFineTuningData == null)
            {
                throw new NullReferenceException($"{nameof(remoteFineTuningData)} can't be null");
            }

            // A null HearingInstruments list, an empty one, or one with no entry for this side
            // gives null and the throw below; with several entries for the side, the first is
            // taken.
            var remoteFineTuningPackageData = remoteFineTuningData.HearingInstruments
                ?.Where(x => x.EarSide == ToEarSide(hearingInstrument.Side))
                .FirstOrDefault();

            if (remoteFineTuningPackageData == null)
            {
                throw new NullReferenceException("The corresponding hearing instrument must be present on remoteFineTuningData.");
            }

            logger.Trace($"{nameof(CanApplyRft)}: Parsing {hearingInstrument.Info.FirmwareRevision} to get hiFirmwareVersion");

            var hiFirmwareVersion = HearingInstrumentInfo.GetTDIVersion(hearingInstrument.Info.FirmwareRevision);

            logger.Trace($"{nameof(CanApplyRft)}: Parsing {remoteFineTuningPackageData.CDIVersion} to get rftFirmwareVersion");
            var rftFirmwareVersion = Version.Parse(remoteFineTuningPackageData.CDIVersion);

            var hiDeviceName = hearingInstrument.Info.DeviceName;

            var rftDeviceName = remoteFineTuningPackageData.DeviceName;

            return CanApplyRft(rftFirmwareVersion, hiFirmwareVersion, rftDeviceName, hiDeviceName);
        }

        /// <summary>
        /// Both checks must pass: RFT 2.1 against instrument 2.7 clears the version check, yet is
        /// still refused if the two device names give different platforms.
        /// </summary>
        private static bool CanApplyRft(Version rftFirmwareVersion, Version hiFirmwareVersion, string rftDeviceName, string hiDeviceName)
        {
            logger.Trace($"{nameof(CanApplyRft)}: HI  | {hiFirmwareVersion} | {hiDeviceName}");
            logger.Trace($"{nameof(CanApplyRft)}: RFT | {rftFirmwareVersion} | {rftDeviceName}");

            // Whether there are any blockers	
            var isBlocked = AnyMajorRFTVersionBlockers(rftFirmwareVersion, hiFirmwareVersion);
            var isSamePlatform = IsSamePlatform(rftDeviceName, hiDeviceName);

            logger.Trace($"{nameof(CanApplyRft)}: rftFirmwareVersion = {rftFirmwareVersion}, hiFirmwareVersion = {hiFirmwareVersion}, rftDeviceName = {rftDeviceName}, hiDeviceName = {hiDeviceName}, isBlocked = {isBlocked}, isSamePlatform = {isSamePlatform}");
            // The non-short-circuit & has no effect on the result here, because both values are
            // already computed.
            return !isBlocked & isSamePlatform;
        }

        /// <summary>
        /// Whether the major versions of the RFT package and the aid differ.
        /// </summary>
        /// <param name="rftFirmwareRevision">The firmware revision of the RFT package.</param>
        /// <param name="hiFirmwareRevision">The firmware revision of the aid.</param>
        /// <returns>True if the major versions differ and the RFT package is blocked</returns>
        public static bool AnyMajorRFTVersionBlockers(string rftFirmwareRevision, string hiFirmwareRevision)
        {
            // Comparing the majors is left to HearingInstrumentInfo.TDIMajorAreEqual, and its
            // result is inverted so that true means blocked.
            var result = !HearingInstrumentInfo.TDIMajorAreEqual(rftFirmwareRevision, hiFirmwareRevision);
            logger.Trace($"{nameof(AnyMajorRFTVersionBlockers)}: {result}");

            return result;
        }

        /// <summary>
        /// Whether the major versions of the RFT package and the aid differ.
        /// </summary>
        /// <param name="rftFirmwareVersion">The firmware version of the RFT package.</param>
        /// <param name="hiFirmwareVersion">The firmware version of the aid.</param>
        /// <returns>True if the major versions differ and the RFT package is blocked</returns>
        public static bool AnyMajorRFTVersionBlockers(Version rftFirmwareVersion, Version hiFirmwareVersion)
        {
            // Only Major is compared, so 2.1 against 2.9 passes and 3.0 against 2.9 is blocked; a
            // null instrument version lifts the comparison to null, which never equals an int, so
            // it counts as blocked, while a null package version throws.
            var result = rftFirmwareVersion.Major != hiFirmwareVersion?.Major;
            logger.Trace($"{nameof(AnyMajorRFTVersionBlockers)}: {result}");
            return result;
        }

        private static bool IsSamePlatform(string deviceName1, string deviceName2)
        {
            // Each device name is parsed separately; only the resulting Platform values are
            // compared, by ==, not the names themselves.
            var productInformation1 = new ProductInformation(deviceName1);
            var productInformation2 = new ProductInformation(deviceName2);

            logger.Trace($"{nameof(IsSamePlatform)}: comparing {productInformation1.Platform} to {productInformation2.Platform}");

            return productInformation1.Platform == productInformation2.Platform;
        }

        private static EarSide ToEarSide(HearingInstrumentSide side)
        {
            // Any side other than Left or Right throws; the call runs inside the Where lambda, so
            // it runs only when the list has entries.
            switch (side)
            {
                case HearingInstrumentSide.Left:
                    return EarSide.Left;
                case HearingInstrumentSide.Right:
                    return EarSide.Right;
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion
    }
}

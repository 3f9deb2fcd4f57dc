using System;
using System.Linq;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace Model
{
    /// <summary>
    /// Tells whether a firmware package can be written to an instrument: both must be given, and
    /// the package must hold a certificate and at least one chunk, each with data.
    /// </summary>
    internal static class FirmwareUpdateChecker
    {
        /// <summary>
        /// Null when the update can go ahead; otherwise the exception that says why not.
        /// </summary>
        public static Exception CanApplyFirmwareUpdate(IHearingInstrument hearingInstrument, FirmwareUpdateData firmwareUpdateData)
        {
            if (hearingInstrument == null)
            {
                return new ArgumentNullException(nameof(hearingInstrument));
            }
            if (firmwareUpdateData == null)
            {
                return new ArgumentNullException(nameof(firmwareUpdateData));
            }
            byte[] certificate;
            try
            {
                certificate = firmwareUpdateData.GetFirmwareCertificateRawData();
            }
            catch (FormatException)
            {
                certificate = new byte[0];
            }
            if (certificate.Length == 0
                || firmwareUpdateData.FirmwareChunks == null
                || !firmwareUpdateData.FirmwareChunks.Any()
                || firmwareUpdateData.FirmwareChunks.Any(chunk => chunk == null || chunk.ChunkDataLength == 0))
            {
                return new FirmwareUpdateException(FirmwareUpdateManagerFirmwareUpdateIdleStatus.FailedWrongRFUPackage, default(FirmwareUpdateProgress), false);
            }
            return null;
        }
    }
}

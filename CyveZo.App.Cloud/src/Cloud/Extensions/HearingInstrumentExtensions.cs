/*
 * Turns a live hearing instrument into the forms the cloud code uses: a flat info record, a data
 * model built from that record, a cloud ear side and a patient consent storage space. The data
 * model path runs through the info record, and the info record maps the side through the ear-side
 * switch.
 */
using GN.Fitting.DeviceStorage.PatientConsentSpace;
using Model;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud.Extensions
{
	public static class HearingInstrumentExtensions
	{
        public static HearingInstrumentInfo ToInfo(this IHearingInstrument hi)
        {
            // Copies the live instrument into the info. DeviceName fills both ProductBLEID and
            // DeviceName, and the instrument itself travels with it.
            return new HearingInstrumentInfo
            {
                BrandId = (int)hi.Info.ProductInfo.Brand,
				BluetoothAddress = hi.Info.BluetoothAddress,
				OtherNetworkAddress = hi.Info.OtherId,
				NetworkAddress = hi.Info.OwnId,
				ProductBLEID = hi.Info.DeviceName,
				DeviceName = hi.Info.DeviceName,
				FirmwareVersion = hi.Info.FirmwareRevision,
				HIID = hi.Info.HIID,
				EarSide = hi.Side.ToCloudEarSide(),
				IsRFTEnabled = hi.IsRFTEnabled,
				IsRFUEnabled = hi.IsRFUEnabled,
				ModelName = hi.Info.ModelNumber,
				Platform = hi.Info.ProductInfo.Platform,
				SerialNumber = hi.Info.SerialNumber,
                LastFittedId = hi.LastFittedId,
                Instrument = hi
			};
        }

        /// <summary>
        /// Because the model is built from ToInfo, an instrument whose side is neither Left nor
        /// Right throws here before any model exists.
        /// </summary>
        public static HearingInstrumentDataModel ToHIDataModel(this IHearingInstrument hi)
        {
            return hi.ToInfo().ToHIDataModel();
        }

        public static Earside ToCloudEarSide(this HearingInstrumentSide side)
        {
            // Only Left and Right are accepted. Any other side throws.
            switch (side)
            {
                case HearingInstrumentSide.Left:
                    return Earside.Left;
                case HearingInstrumentSide.Right:
                    return Earside.Right;
                default:
                    // ToInfo does not catch this, so the exception reaches whoever asked for the
                    // info or the model.
                    throw new System.IndexOutOfRangeException();
            }
        }

        public static PatientConsentStorageSpace GetPatientConsentData(this IHearingInstrument hearingInstrument)
        {
            // With no consent data on the instrument the storage space stays empty.
            var storageSpace = new PatientConsentStorageSpace();
            if (hearingInstrument.PatientConsentData != null)
            {
                // Each call loads into a storage space created by that call, not one reused from
                // an earlier call.
                storageSpace.LoadPatientConsentData(hearingInstrument.PatientConsentData);
            }

            return storageSpace;
        }
	}
}

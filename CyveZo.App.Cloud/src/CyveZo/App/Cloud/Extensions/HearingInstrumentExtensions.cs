/*
 * Extension methods that turn an IHearingInstrument into cloud-side data. ToInfo copies identity,
 * product, RFT/RFU flags and the instrument itself into a HearingInstrumentInfo. ToHIDataModel
 * chains that result into the HearingInstrumentInfo extension of the same name to build the
 * transfer model. The instrument's side is mapped to Earside, and its feature set is mapped to a
 * DeviceFittingMode. Stored consent data is loaded into a fresh PatientConsentStorageSpace.
 */
using System;
using GN.Fitting.DeviceStorage.PatientConsentSpace;
using CyveZo.App.Model;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace CyveZo.App.Cloud.Extensions
{
    public static class HearingInstrumentExtensions
    {
        public static HearingInstrumentInfo ToInfo(this IHearingInstrument hi)
        {
            return new HearingInstrumentInfo()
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

        public static HearingInstrumentDataModel ToHIDataModel(this IHearingInstrument hi)
        {
            return hi.ToInfo().ToHIDataModel();
        }

        public static Earside ToCloudEarSide(this HearingInstrumentSide side)
        {
            switch (side)
            {
                case HearingInstrumentSide.Left:
                    return Earside.Left;
                case HearingInstrumentSide.Right:
                    return Earside.Right;
                default:
                    // Only Left and Right are mapped; every other HearingInstrumentSide value
                    // throws IndexOutOfRangeException.
                    throw new IndexOutOfRangeException();
            }
        }

        public static DeviceFittingMode GetDeviceFittingMode(this IHearingInstrument hearingInstrument)
        {
            // Both features give Fusion and RealTimeFitting alone gives RealTimeFitting;
            // RealTimeUpdate without RealTimeFitting still gives NotRealTime.
            if (hearingInstrument.SupportedHIFeatures.Contains(SupportedFeatures.RealTimeFitting))
            {
                if (hearingInstrument.SupportedHIFeatures.Contains(SupportedFeatures.RealTimeUpdate))
                {
                    return DeviceFittingMode.Fusion;
                }

                return DeviceFittingMode.RealTimeFitting;
            }

            return DeviceFittingMode.NotRealTime;
        }

        public static PatientConsentStorageSpace GetPatientConsentData(this IHearingInstrument hearingInstrument)
        {
            // When the instrument has no consent data, the result is an empty storage space rather
            // than null.
            var storageSpace = new PatientConsentStorageSpace();
            if (hearingInstrument.PatientConsentData != null)
            {
                storageSpace.LoadPatientConsentData(hearingInstrument.PatientConsentData);
            }

            return storageSpace;
        }
    }
}

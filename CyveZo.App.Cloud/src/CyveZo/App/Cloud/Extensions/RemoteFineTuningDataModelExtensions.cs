/*
 * Maps remote fine-tuning and firmware-update cloud models into app-side info objects.
 * ToRFTPackageInfo decodes both Base64 authentication packages and deserializes the payload only
 * after the HSM verification helpers accept both; otherwise it throws SecurityException. The
 * firmware-update ToInfo scans the deserialized package contents once per requested type and takes
 * the first entry of that type. It throws RFUCertificateException when that entry fails its
 * validity checks. The last class turns RFT package types into RfxPackageInfoType values used by
 * the package info.
 */
using Model;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using System;
using System.Security;
using CyveZo.XPlatform.CommonDataFormatAPI;

namespace Cloud.Extensions
{
    internal static class RemoteFineTuningDataModelExtensions
    {
        public static RFXInfo ToRFTInfo(
            this RemoteFineTuningDataModel model,
            HearingInstrumentInfo hiRight,
            HearingInstrumentInfo hiLeft)
        {
            // RFTStatus is a numeric cast, so model.RFTStatus must use the same numbering as
            // RFTStatus; the source model itself is kept in RemoteFineTuningData.
            return new RFXInfo(RFXType.RFT) {
                Description = model.Description,
                LastFittedID = model.LastFittedID,
                RFTID = model.RFTID,
                RFTStatus = (RFTStatus)model.RFTStatus,
                HiRight = hiRight,
                HiLeft = hiLeft,
                ReceivedDate = model.ReceivedDate,
                RSRId = model.RSRID,
                RemoteFineTuningData = model
            };
        }
    }

    internal static class RemoteFineTuningPackageDataExtensions
    {
        public static RFXPackageInfo ToRFTPackageInfo(
            this RemoteFineTuningPackageData data)
        {
            byte[] initialPackageData =
                ConversionHelpers.GetBytesFromBase64EncodedString(
                    data.RFTInitialAuthenticationPackage);
            byte[] finalPackageData =
                ConversionHelpers.GetBytesFromBase64EncodedString(
                    data.RFTFinalAuthenticationPackage);
            
            // && short-circuits, so the final package is not checked when the initial one fails.
            if (EncryptDecrptHelpers.VerifyRftInitialCommonPackageFromHsm(initialPackageData)
                && EncryptDecrptHelpers.VerifyRftFinalCommonPackageFromHsm(finalPackageData))
            {
                // The payload is deserialized only once both packages have passed verification.
                byte[] payload =
                    Serializer.Deserialize<byte[]>(data.PayLoadContent);

                return new RFXPackageInfo
                {
                    PayloadData = payload,
                    AuthenticationData =
                        ConversionHelpers.GetBytesFromBase64EncodedString(
                            data.RFTInitialAuthenticationPackage),
                    HearingInstrumentID =
                        ConversionHelpers.GetBytesFromBase64EncodedString(
                            data.HearingInstrumentID),
                    CreationTime = data.CreationTime,
                    DataType = data.RftType.ToRfxPackageInfoType()
                };
            }

            throw new SecurityException("The received package cannot be trusted");
        }
    }

    internal static class RemoteFirmwareUpdateExtensions
    {
        public static RemoteFirmwareUpdateInfo ToInfo(this RemoteFirmwareUpdateDataModel model)
        {
            if (ReferenceEquals(model, null))
            {
                return null;
            }

            return new RemoteFirmwareUpdateInfo()
            {
                HearingInstrument = model.HearingInstrument.ToInfo(),
                UpdateData = GetUpdateData(model, CyveZo.XPlatform.CloudCommonData.RemotePackageDataTypeRFU.FirmwareUpdate),
                RestoreData = GetUpdateData(model, CyveZo.XPlatform.CloudCommonData.RemotePackageDataTypeRFU.AFUPackage),
                RfuId = model.RFUID,
                FirmwareVersion = model.FirmwareVersion
            };
        }

        private static FirmwareUpdateData GetUpdateData(RemoteFirmwareUpdateDataModel model, CyveZo.XPlatform.CloudCommonData.RemotePackageDataTypeRFU type)
        {
            // A fresh package object per call means the two lookups share no state.
            var rfuPackage = new RemoteFirmwareUpdatePackage();
            rfuPackage.DeSerializeData(model.PackageData);
            foreach (var item in rfuPackage.PackageContents)
            {
                // The first entry of the requested type decides the outcome: a valid one returns
                // its firmware data and an invalid one throws, and later entries of that type are
                // never examined.
                if (item.RfuType == type)
                {
                    var updatePackageData = Serializer.Deserialize<FirmwareUpdatePackageData>(item.PayLoadContent);
                    if (IsValidFirmwareUpdatePackage(updatePackageData))
                    {
                        return updatePackageData.FirmwareData;
                    }

                    throw new RFUCertificateException(
                        model.RFUID,
                        model.HearingInstrument.ToInfo(),
                        type
                    );
                }
            }
            // A missing type is not an error; the caller receives null.
            return null;
        }

        /// <summary>
        /// The conditions stop at the first false, so the certificate and data checks run only on a
        /// non-null package that has firmware data.
        /// </summary>
        private static bool IsValidFirmwareUpdatePackage(FirmwareUpdatePackageData firmwareUpdatePackageData)
        {
            // Verify if the package is valid before using it. 
            return firmwareUpdatePackageData != null &&
                firmwareUpdatePackageData.FirmwareData != null &&
                firmwareUpdatePackageData.IsPackageCertificateValid() &&
                firmwareUpdatePackageData.IsRFUPackageDataValid();
        }
    }

    internal static class RemotePackageDataTypeRFTExtensions
    {
        /// <summary>
        /// Each RFT package type maps by name; any value outside the five listed throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static RfxPackageInfoType ToRfxPackageInfoType(
            this RemotePackageDataTypeRFT rftPackageType)
        {
            switch (rftPackageType)
            {
                case RemotePackageDataTypeRFT.Undefined:
                    return RfxPackageInfoType.Undefined;
                case RemotePackageDataTypeRFT.Dispenser:
                    return RfxPackageInfoType.RFTDispenser;
                case RemotePackageDataTypeRFT.Restore:
                    return RfxPackageInfoType.RFTRestore;
                case RemotePackageDataTypeRFT.Update:
                    return RfxPackageInfoType.RFTUpdate;
                case RemotePackageDataTypeRFT.Settings:
                    return RfxPackageInfoType.RFTSettings;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }
}

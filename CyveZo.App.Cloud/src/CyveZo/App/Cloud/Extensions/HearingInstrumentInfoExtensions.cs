/*
 * Converts a HearingInstrumentInfo into the cloud and rendezvous transfer models, encoding the
 * Bluetooth address and HIID as Base64 and splitting LastFittedId into a timestamp and an FSW
 * version. ToCochlearPairingInfoModel builds on ToHIDataModel and adds the own and other network
 * addresses, parsed from colon-separated hex and re-encoded as Base64. ToAlgoPackage reads the
 * platform flags of the instrument held in Info.Instrument. IsInstrumentsConnected matches against
 * the hearing system's connected instruments by Bluetooth address.
 */
using System;
using System.Globalization;
using System.Linq;
using BLE.HI;
using Model;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;

namespace Cloud.Extensions
{
    public static class HearingInstrumentInfoExtensions
    {
        public static HearingInstrumentDataModel ToHIDataModel(this HearingInstrumentInfo info)
        {
            if (info == null)
            {
                return null;
            }

            // BitConverter emits bytes in machine order (little-endian on common platforms).
            // Resizing to six therefore keeps the first six bytes of a wider integer, for example
            // the low 48 bits of an 8-byte value, and zero-pads a narrower one.
            byte[] addressBytes = BitConverter.GetBytes(info.BluetoothAddress);
            Array.Resize(ref addressBytes, 6);

            string btAddress = ConversionHelpers.GetBase64StringFromBytes(addressBytes);
            string HIID = ConversionHelpers.GetBase64StringFromBytes(info.HIID);
            // ToXEarSide throws for Both, so an info with a binaural side cannot be converted
            // here.
            EarSide earSide = ToXEarSide(info.EarSide);

            ulong timeStamp = LastFittedIDUtility.ExtractTimestampFromLastFittedID(info.LastFittedId);

            string fswVersion = LastFittedIDUtility.ExtractFSWVersionFromLastFittedID(info.LastFittedId);

            return new HearingInstrumentDataModel
            {
                BTAddress = btAddress,
                EarSide = earSide,
                HIID = HIID,
                LastFittedID = timeStamp,
                FSWVersion = fswVersion,
                FirmwareVersion = info.FirmwareVersion,
                IsRFTEnabled = info.IsRFTEnabled,
                IsRFUEnabled = info.IsRFUEnabled,
                BrandId = info.BrandId,
                SerialNumber = info.SerialNumber,
                ModelName = info.ModelName,
                DeviceName = info.DeviceName,
                CDIVersion = Model.HearingInstrumentInfo.TDIVersionFromPlatform(info.Platform, info.FirmwareVersion)?.ToString(),
                FDIVersion = Model.HearingInstrumentInfo.TDIVersionFromPlatform(info.Platform, info.FirmwareVersion)?.ToString()
            };
        }
        
        /// <summary>
        /// This is a slimmer model with the same address and HIID encoding as ToHIDataModel but no
        /// ear side, so a Both side does not throw here.
        /// </summary>
        public static HIDataModel ToRendezvousHIDataModel(this HearingInstrumentInfo info)
        {
            if (info == null)
            {
                return null;
            }

            byte[] addressBytes = BitConverter.GetBytes(info.BluetoothAddress);
            Array.Resize(ref addressBytes, 6);

            string btAddress = ConversionHelpers.GetBase64StringFromBytes(addressBytes);
            string HIID = ConversionHelpers.GetBase64StringFromBytes(info.HIID);

            uint timeStamp = LastFittedIDUtility.ExtractTimestampFromLastFittedID(info.LastFittedId);

            return new HIDataModel
            {
                BTAddress = btAddress,
                HIID = HIID,
                LastFittedID = timeStamp,
                SerialNumber = info.SerialNumber,
            };
        }

        /// <summary>
        /// Only Left and Right map; Both or any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static EarSide ToXEarSide(this Earside side)
        {
            switch (side)
            {
                case Earside.Left:
                    return EarSide.Left;
                case Earside.Right:
                    return EarSide.Right;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Null maps to null and empty to an empty array. Otherwise each colon-separated part is
        /// parsed as a hex byte, for example "0A:ff:3" gives {0x0A, 0xFF, 0x03}; a part such as
        /// "100" or "zz" makes byte.Parse throw.
        /// </summary>
        private static byte[] ConvertNetworkAddrStringToByteArray(string networkAddrStr)
        {
            if (networkAddrStr == null)
            {
                return null;
            }
            if (networkAddrStr == "")
            {
                return new byte[0];
            }
            return networkAddrStr.Split(':').Select(t => byte.Parse(t, NumberStyles.HexNumber)).ToArray();
        }

        public static CochlearPairingInfoModel ToCochlearPairingInfoModel(this HearingInstrumentInfo info, string deviceId, string otherId)
        {
            if (info == null)
            {
                return null;
            }

            // Reusing the data model keeps BTAddress, HIID, EarSide and LastFittedID encoded
            // exactly as in ToHIDataModel, including its throw on a Both side.
            HearingInstrumentDataModel hiModel = info.ToHIDataModel();

            return new CochlearPairingInfoModel()
            {
                BTAddress = hiModel.BTAddress,
                DeviceID = deviceId,
                EarSide = hiModel.EarSide,
                HIID = hiModel.HIID,
                LastFittedID = hiModel.LastFittedID,
                LeaOwnID = Convert.ToBase64String(ConvertNetworkAddrStringToByteArray(info.NetworkAddress)),
                LeaOtherID = Convert.ToBase64String(ConvertNetworkAddrStringToByteArray(otherId)),
                ModelName = info.ModelName,
                SerialNumber = info.SerialNumber
            };
        }

        /// <summary>
        /// The checks run in order and the first true flag wins; D3 and D3_1 share TP6_CD, and no
        /// match throws with the platform and interface type in the message.
        /// </summary>
        public static AlgoPackage ToAlgoPackage(this HearingInstrumentInfo info)
        {
            if (info.Instrument.Info.IsP6)
            {
                return AlgoPackage.P6;
            }

            if (info.Instrument.Info.IsD1)
            {
                return AlgoPackage.D1;
            }

            if (info.Instrument.Info.IsD2)
            {
                return AlgoPackage.D2;
            }

            if (info.Instrument.Info.IsD3 || info.Instrument.Info.IsD3_1)
            {
                return AlgoPackage.TP6_CD;
            }

            throw new ArgumentException(string.Format("Unable to locate AlgoPackage for HI Platform {0} with HI Interface {1}",
                info.Instrument.Info.ProductInfo.Platform, info.Instrument.Info.HIInterfaceType));
        }

        public static bool IsInstrumentsConnected(this HearingInstrumentInfo info, IHearingSystem hearingSystem)
        {
            // Connection is decided by Bluetooth address alone.
            return hearingSystem.GetConnectedHearingInstruments().Any(hi => info.BluetoothAddress == hi.Info.BluetoothAddress);
        }
    }
}

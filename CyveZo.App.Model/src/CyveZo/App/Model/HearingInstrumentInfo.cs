/*
 * Value type describing one connected hearing instrument: Bluetooth address, HIID bytes, firmware,
 * model and serial strings, IDs, device name, private label and interface type, serialized with
 * Json.NET attributes. Product information is parsed from DeviceName on each access and feeds the
 * platform predicates and the private-label rule. Static helpers pull TDI, CDI, FDI and display
 * versions out of firmware strings. Newer helpers go through DeviceFirmwareVersionParser; the
 * obsolete ones use fixed character offsets. Equality and hashing compare field values and HIID
 * contents but ignore HIInterfaceType.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using CyveZo.XPlatform.Transform.Parsers;
using BLE.HI;
using Common;

namespace Model
{
    /// <summary>
    /// Copying the struct copies the HIID reference, not the bytes. A default-initialized value has
    /// a null HIID, while Default() gives a zero-filled one.
    /// </summary>
    public struct HearingInstrumentInfo
    {
        [JsonProperty("BTAddr")]
        public ulong BluetoothAddress { get; set; }
        /// <summary>
        /// The constructor always stores a fresh array of HearingGlobals.HIIDLength bytes. The
        /// setter and deserialization can assign any array, including null.
        /// </summary>
        [JsonProperty]
        public byte[] HIID { get; set; }
        /// <summary>
        /// A label ID counts as private if it is in 1–100 or at least 10000. 0 and 101–9999 do not
        /// count.
        /// </summary>
        /// <summary>
        /// The length of an HIID.
        /// </summary>
        public const int GNMasterIdSize = HearingGlobals.HIIDLength;
        /// <summary>
        /// Used only by IsPrivateLabel.
        /// </summary>
        static readonly ushort PrivateLabelMinValue = 1;
        static readonly ushort PrivateLabelMaxValue = 100;
        static readonly ushort PrivateLabelUpperValue = 10000;
        [JsonProperty("Firmware")]
        public string FirmwareRevision { get; set; }
        [JsonProperty("ModelNb")]
        public string ModelNumber { get; set; }
        [JsonProperty("SerialNb")]
        public string SerialNumber { get; set; }
        [JsonIgnore]
        public ulong SerialNumberAsLong
        {
            get
            {
                ulong result = 0;
                // Null or empty serial numbers give 0.
                if (!string.IsNullOrEmpty(SerialNumber))
                {
                    // Characters are read from last to first, each shifted in as a 4-bit value, so
                    // the first character ends up in the lowest nibble. For "123": 3, then 0x32,
                    // then 0x321, which is 801. After 16 characters, the earliest-shifted values
                    // are pushed out of the top.
                    for (int i = 0; i < SerialNumber.Length; i++)
                    {
                        result = result << 4;
                        ulong s = SerialNumber[SerialNumber.Length - i - 1] - (ulong)'0';
                        result = result | s;
                    }
                }
                return result;
            }
        }
        [JsonProperty]
        public string OwnId { get; set; }
        [JsonProperty]
        public string OtherId { get; set; }
        [JsonProperty("DeviceId")]
        public UInt32 DeviceId { get; set; }
        [JsonProperty("DeviceName")]
        public string DeviceName { get; set; }
        [JsonIgnore]
        public ProductInformation ProductInfo { get => new ProductInformation(DeviceName); }
        [JsonIgnore]
        public bool IsP4 { get => ProductInfo.Platform == ProductInformationPlatform.Palpatine4; }
        [JsonIgnore]
        public bool IsP5 { get => ProductInfo.Platform == ProductInformationPlatform.Palpatine5; }
        [JsonIgnore]
        public bool IsP6 { get => ProductInfo.Platform == ProductInformationPlatform.Palpatine6; }
        /// <summary>
        /// Relies on the numeric order of the ProductInformationPlatform enum.
        /// </summary>
        [JsonIgnore]
        public bool IsPalpatine { get => ProductInfo.Platform >= ProductInformationPlatform.Palpatine4; }
        [JsonIgnore]
        public bool IsD1 { get => ProductInfo.Platform == ProductInformationPlatform.Dooku1; }
        [JsonIgnore]
        public bool IsD2 { get => ProductInfo.Platform == ProductInformationPlatform.Dooku2; }
        /// <summary>
        /// A Dooku3 with the Torment interface counts as IsD3_1 instead. IsD3_1 depends only on the
        /// interface type, not the platform.
        /// </summary>
        [JsonIgnore]
        public bool IsD3 { get => ProductInfo.Platform == ProductInformationPlatform.Dooku3 && HIInterfaceType != HIInterfaceType.Torment; }
        [JsonIgnore]
        public bool IsD3_1 { get => HIInterfaceType == HIInterfaceType.Torment; }
        [JsonIgnore]
        public bool IsAtLeastDooku { get => ProductInfo.Platform >= ProductInformationPlatform.Dooku1; }
        [JsonIgnore]
        public bool IsAtLeastDooku2 { get => ProductInfo.Platform >= ProductInformationPlatform.Dooku2; }
        [JsonIgnore]
        public bool IsAtLeastDooku3 { get => ProductInfo.Platform >= ProductInformationPlatform.Dooku3; }
        /// <summary>
        /// Relies on the numeric order of HIInterfaceType.
        /// </summary>
        [JsonIgnore]
        public bool IsAtLeastDooku3_1 { get => HIInterfaceType >= HIInterfaceType.Torment; }

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET's default rules serialize it under its own
        /// name. It plays no part in equality or hashing.
        /// </summary>
        public HIInterfaceType HIInterfaceType { get; set; }
        [JsonIgnore]
        public bool IsOTC
        {
            get
            {
                ProductInformation productInfo = ProductInfo;
                // OTC counts only on Dooku2; an OTC form factor on another platform returns false.
                return productInfo.Platform == ProductInformationPlatform.Dooku2 && productInfo.FormFactor == ProductInformationFormFactor.OTC;
            }
        }
        [JsonProperty("PrivateLabelId")]
        public ushort PrivateLabelId { get; set; }


        public HearingInstrumentInfo(ulong bluetoothAddress, byte[] hiid, string firmwareRevision, string modelNumber, string serialNumber, string ownId, string otherId, UInt32 deviceId, string deviceName, ushort privateLabelId, HIInterfaceType hiInterfaceType)
        {
            BluetoothAddress = bluetoothAddress;
            // A fresh array is always allocated, so the instance never shares the caller's HIID. A
            // null hiid leaves it zero-filled, which also means Clone copies the bytes.
            HIID = new byte[HearingGlobals.HIIDLength];
            if (hiid != null)
            {
                if (hiid.Length != HearingGlobals.HIIDLength)
                {
                    // The second argument becomes the exception's parameter name, so it carries
                    // the rejected length.
                    throw new ArgumentException("Length of HIID must be 20", hiid.Length.ToString());
                }
                Buffer.BlockCopy(hiid, 0, HIID, 0, 20);
            }
            FirmwareRevision = firmwareRevision;
            ModelNumber = modelNumber;
            SerialNumber = serialNumber;
            OwnId = ownId;
            OtherId = otherId;
            DeviceId = deviceId;
            DeviceName = deviceName;
            PrivateLabelId = privateLabelId;
            HIInterfaceType = hiInterfaceType;
        }

        public static HearingInstrumentInfo Default()
        {
            // The empty strings here fail SanityCheck, so a default instance never passes
            // DefaultAdvancedFeaturesPlatformCheck.
            return new HearingInstrumentInfo(0, new byte[HearingGlobals.HIIDLength], "", "", "", "", "", 0, "", 0, HIInterfaceType.CrossoverV3);
        }

        public HearingInstrumentInfo Clone()
        {
            return new HearingInstrumentInfo(BluetoothAddress, HIID, FirmwareRevision, ModelNumber, SerialNumber, OwnId, OtherId, DeviceId, DeviceName, PrivateLabelId, HIInterfaceType);
        }

        /// <summary>
        /// Validates that all string data are valid non-empty strings
        /// </summary>
        /// <returns>false if not</returns>
        public bool SanityCheck()
        {
            if (HIID == null || HIID.Length != HearingGlobals.HIIDLength)
            {
                return false;
            }

            if (string.IsNullOrEmpty(FirmwareRevision)
                || string.IsNullOrEmpty(ModelNumber)
                || string.IsNullOrEmpty(SerialNumber))
            {
                return false;
            }

            // OtherId may be empty but not null, while every other string must be non-empty.
            // BluetoothAddress, DeviceId and PrivateLabelId are not checked.
            if (string.IsNullOrEmpty(OwnId)
                || OtherId == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(DeviceName))
            {
                return false;
            }

            return true;
        }

        public bool IsPrivateLabel()
        {
            // Before Palpatine6, the product information must also report HasPrivateLabel. For
            // example, ID 50 is private on Palpatine6 without that flag, while 0 and 5000 are
            // never private.
            if (ProductInfo.Platform < ProductInformationPlatform.Palpatine6)
            {
                return ProductInfo.HasPrivateLabel
                    && ((PrivateLabelId >= PrivateLabelMinValue && PrivateLabelId <= PrivateLabelMaxValue) || !(PrivateLabelId < PrivateLabelUpperValue));
            }
            return (PrivateLabelId >= PrivateLabelMinValue && PrivateLabelId <= PrivateLabelMaxValue) || !(PrivateLabelId < PrivateLabelUpperValue);
        }

        [System.Obsolete]
        public static UInt16 ConvertFirmwareToConfigVersion(string version)
        {
            // Expects exactly one 'C'. With eight characters after it, the first two digits form
            // the low byte and the next two the high byte, so "01020304" gives (2 << 8) | 1 = 513.
            // Any other suffix longer than two characters puts everything after the first two into
            // the high byte. UInt16.Parse throws on non-digits.
            var splittedOnC = version.Split('C');
            if (splittedOnC.Length == 2)
            {
                //TDI version is here
                if (splittedOnC[1].Length == 8)
                {
                    string cdiFdi = splittedOnC[1];
                    UInt16 cdi = UInt16.Parse(cdiFdi.Substring(0, 2));
                    uint configVersion = (UInt16)((UInt16.Parse(cdiFdi.Substring(2, 2)) << 8) | (cdi));
                    return (UInt16)configVersion;
                }
                else if (splittedOnC[1].Length > 2) //For 1p1, only one byte there.
                {
                    string cdiFdi = splittedOnC[1];
                    UInt16 cdi = UInt16.Parse(cdiFdi.Substring(0, 2));
                    uint configVersion = (UInt16)((UInt16.Parse(cdiFdi.Substring(2, cdiFdi.Length - 2)) << 8) | (cdi));
                    return (UInt16)configVersion;
                }
            }

            return 0;
        }

        [System.Obsolete]
        public static UInt16 ConvertFirmwareToCDIOrFDIVersion(string version, bool toCDI)
        {
            UInt16 value = 0; 
            // The string must be FirmwareVersionLength (11) characters with a single 'C' followed
            // by eight characters, which puts the 'C' at index 2. All other input returns 0.
            if (string.IsNullOrEmpty(version) || version.Length != FirmwareVersionLength)
            {
                return value;
            }

            var splittedOnC = version.Split('C');
            if (splittedOnC.Length == 2) 
            {
                //TDI version is here
                if (splittedOnC[1].Length == 8)
                {
                    string cdiFdi = splittedOnC[1];
                    // Offsets index into the part after 'C': for "ABC12345678", CDI reads "56" and
                    // FDI reads "78".
                    int start = toCDI ? cdiDigitsStart : fdiDigitsStart;
                    value = UInt16.Parse(cdiFdi.Substring(start, fdiCdiLength));
                    return value;
                }
            }
            return value;
        }

        public static int GetFWVersionToCDIOrFDIVersion(string version, bool toCDI)
        {
            if (string.IsNullOrEmpty(version) || string.IsNullOrWhiteSpace(version))
            {
                return 0;
            }

            // CDI maps to the parsed Build and FDI to the parsed Revision. System.Version reports
            // -1 for a component the parsed version lacks. Blank or unparsable input gives 0.
            if (DeviceFirmwareVersionParser.TryParseFirmwareVersionString(version, out var result))
            {
                if (toCDI)
                {
                    return result.Build;
                }
                else
                {
                    return result.Revision;
                }
            }

            return 0;
        }

        /// <summary>
        /// Calculate the TDI version from the firmware version
        /// </summary>
        /// <param name="platformType"></param>
        /// <param name="deviceVersionString"></param>
        /// <returns></returns>
        [System.Obsolete]
        public static System.Version TDIVersionFromPlatform(ProductInformationPlatform platformType, string deviceVersionString)
        {
            if (string.IsNullOrEmpty(deviceVersionString))
            {
                return null;
            }

            System.Version result = null;
            int majorValue = -1;
            int minorValue = -1;
            var tryMajor = false;
            var tryMinor = false;

            // Palpatine6 takes single digits at indexes 6 and 7. Dooku takes two digits at indexes
            // 2 and 4, so "D10107" gives 1.7. If the major fails to parse, both are re-read at
            // indexes 3 and 5. Any other platform returns null.
            switch (platformType)
            {
                case ProductInformationPlatform.Palpatine6:
                    tryMajor = int.TryParse(deviceVersionString.Substring(Palpatine6VersionOffsetMajor, Palpatine6VersionLength), out majorValue);
                    tryMinor = int.TryParse(deviceVersionString.Substring(Palpatine6VersionOffsetMinor, Palpatine6VersionLength), out minorValue);
                    break;
                case ProductInformationPlatform.Dooku1:
                case ProductInformationPlatform.Dooku2:
                case ProductInformationPlatform.Dooku3:
                    tryMajor = int.TryParse(deviceVersionString.Substring(DookuVersionOffsetMajor, DookuVersionLength), out majorValue);
                    tryMinor = int.TryParse(deviceVersionString.Substring(DookuVersionOffsetMinor, DookuVersionLength), out minorValue);
                    if (!tryMajor)
                    {
                        tryMajor = int.TryParse(deviceVersionString.Substring(Dooku1p1VersionOffsetMajor, DookuVersionLength), out majorValue);
                        tryMinor = int.TryParse(deviceVersionString.Substring(Dooku1p1VersionOffsetMinor, DookuVersionLength), out minorValue);
                    }
                    break;
                default:
                    break;
            }

            // Both parts must parse; otherwise the result stays null.
            if (tryMajor && tryMinor)
            {
                result = new System.Version(majorValue, minorValue);
            }

            return result;
        }

        public static string GetFormattedPlatformReleaseVersion(ProductInformationPlatform platformType, string deviceVersionString)
        {
            if (string.IsNullOrEmpty(deviceVersionString))
            {
                return null;
            }

            string result = null;

            switch (platformType)
            {
                case ProductInformationPlatform.Palpatine6:
                    result = GetP6FirmwareVersion(deviceVersionString);
                    break;
                case ProductInformationPlatform.Dooku1:
                case ProductInformationPlatform.Dooku2:
                case ProductInformationPlatform.Dooku3:
                    //New value got changed from dooku to 1p1.
                    int majorValue;
                    int minorVlaue; 
                    int modelValue;
                    bool tryMajor;
                    // Failed parses leave 0 in their outputs. For "D10107…", model "1", major "01"
                    // and minor "07" format as "1.1.7", since the int formatting drops leading
                    // zeros.
                    tryMajor = int.TryParse(deviceVersionString.Substring(DookuVersionOffsetMajor, DookuVersionLength), out majorValue);
                    _ = int.TryParse(deviceVersionString.Substring(DookuVersionOffsetMinor, DookuVersionLength), out minorVlaue);
                    _ = int.TryParse(deviceVersionString.Substring(DookuDeviceModelOffset, DookuDeviceModelLength), out modelValue);
                    result = string.Format("{0}.{1}.{2}", modelValue, majorValue, minorVlaue);
                    // When the major at index 2 is not numeric, the 1.1 layout is used instead:
                    // major and minor are read from indexes 3 and 5, and the CDI and FDI from the
                    // obsolete converter are appended. Those two are 0 unless the string fits that
                    // converter's 11-character layout.
                    if (!tryMajor)
                    {
                      _ = int.TryParse(deviceVersionString.Substring(Dooku1p1VersionOffsetMajor, DookuVersionLength), out majorValue);
                      _ = int.TryParse(deviceVersionString.Substring(Dooku1p1VersionOffsetMinor, DookuVersionLength), out minorVlaue);
                      result = string.Format("{0}.{1}.{2}.{3}", majorValue, minorVlaue, ConvertFirmwareToCDIOrFDIVersion(deviceVersionString, true), ConvertFirmwareToCDIOrFDIVersion(deviceVersionString, false));
                    }
                    break;
                default:
                    break;
            }

            return result;
        }

        public static System.Version GetTDIVersion(string deviceVersionString)
        {
            if (string.IsNullOrEmpty(deviceVersionString) || string.IsNullOrWhiteSpace(deviceVersionString))
            {
                return null;
            }

            if (!DeviceFirmwareVersionParser.TryParseFirmwareVersionString(deviceVersionString, out var versionstring) || versionstring == null)
            {
                return null;
            }
            // Keeps only Major and Minor of the parsed version.
            var result = new System.Version(versionstring.Major, versionstring.Minor);

            return result;
        }

        public static System.Version GetFirmwareVersion(string deviceVersionString)
        {
            if (string.IsNullOrEmpty(deviceVersionString) || string.IsNullOrWhiteSpace(deviceVersionString))
            {
                return null;
            }

            // The parser's success flag is not checked; the result is whatever the parser leaves
            // in its out argument.
            DeviceFirmwareVersionParser.TryParseFirmwareVersionString(deviceVersionString, out var result);

            return result;
        }

        public static string GetFormattedFirmwareVersion(string deviceVersionString)
        {
            // System.Version.ToString prints only the components the version defines, for example
            // "1.2.3".
            return GetFirmwareVersion(deviceVersionString).ToString();
        }

        private static string ByteArrayToString(byte[] ba)
        {
            if (ba == null)
            {
                return "";
            }

            // BitConverter writes bytes as "0A-1B"; swapping the dashes gives "0A:1B".
            return BitConverter.ToString(ba).Replace("-", ":");
        }
        public override string ToString()
        {
            // The Bluetooth address is padded to 12 uppercase hex digits, so 0xABCDEF prints as
            // 0x000000ABCDEF.
            return string.Format("(BluetoothAddress={0}, HIID=\"{1}\", FirmwareRevision=\"{2}\", ModelNumber=\"{3}\", " +
                "SerialNumber=\"{4}\", OwnId=\"{5}\", OtherId=\"{6}\", DeviceId={7}, DeviceName=\"{8}\", ProductInfo={9}, " +
                "PrivateLabelId={10}, HIInterfaceType={11})", "0x" + BluetoothAddress.ToString("X12"), ByteArrayToString(HIID),
                FirmwareRevision, ModelNumber, SerialNumber, OwnId, OtherId, DeviceId, DeviceName, ProductInfo, PrivateLabelId,
                HIInterfaceType);
        }

        private static bool CompareByteArrays(byte[] ba1, byte[] ba2)
        {
            // Arrays match only with equal length and equal bytes. Two nulls are equal; one null
            // against an array is not.
            if (ba1 != null && ba2 != null)
            {
                if (ba1.Length != ba2.Length)
                {
                    return false;
                }
                for (int i = 0; i < ba1.Length; i++)
                {
                    if (ba1[i] != ba2[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            return ba1 == null && ba2 == null;
        }

        public static bool CompareHIIDs(byte[] hiid1, byte[] hiid2)
        {
            return CompareByteArrays(hiid1, hiid2);
        }

        /// <summary>
        /// Get the firmware version in [major].[minor].[build].[revision] format.
        /// </summary>
        private static string GetP6FirmwareVersion(string fwVersion, bool stripLeadingZeroes = true)
        {
            if (string.IsNullOrWhiteSpace(fwVersion))
            {
                return string.Empty;
            }

            // \d* also yields empty matches at every non-digit position, which the where clause
            // drops. "01.02a003" becomes "1.2.3" with stripping, or "01.02.003" without.
            var re = new Regex(@"\d*");
            var subversions = from m in re.Matches(fwVersion).Cast<Match>()
                          where !string.IsNullOrWhiteSpace(m.Value)
                          select (stripLeadingZeroes ? StripLeadingZeroes(m.Value) : m.Value);
            return string.Join(".", subversions);
        }

        private static string StripLeadingZeroes(string version)
        {
            var length = version.Length;
            // "0005" gives "5"; an all-zero or empty string gives "0", so a run of zeros never
            // disappears.
            for (int i = 0; i < length; i++)
            {
                if (version[i] != '0')
                {
                    return version.Substring(i);
                }
            }

            return "0";
        }

        public bool Equals(HearingInstrumentInfo other)
        {
            return (this == other);
        }

        public override bool Equals(object obj)
        {
            return (obj is HearingInstrumentInfo) ? (this == (HearingInstrumentInfo)obj) : false;
        }

        public static bool operator ==(HearingInstrumentInfo x, HearingInstrumentInfo y)
        {
            // String fields use ordinal ==, and HIIDs are compared by content. HIInterfaceType is
            // left out, so two instruments differing only in interface type are equal.
            return (x.BluetoothAddress == y.BluetoothAddress
                && CompareHIIDs(x.HIID, y.HIID)
                && x.FirmwareRevision == y.FirmwareRevision
                && x.ModelNumber == y.ModelNumber
                && x.SerialNumber == y.SerialNumber
                && x.OwnId == y.OwnId
                && x.OtherId == y.OtherId
                && x.DeviceId == y.DeviceId
                && x.DeviceName == y.DeviceName
                && x.PrivateLabelId == y.PrivateLabelId);
        }

        public static bool operator !=(HearingInstrumentInfo x, HearingInstrumentInfo y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            // Uses the same fields as ==, so equal instances hash alike. Each HIID byte is then
            // folded in as hash * 7 + byte.
            int hash = new { BluetoothAddress, FirmwareRevision, ModelNumber, SerialNumber, OwnId, OtherId, DeviceId, DeviceName, PrivateLabelId }.GetHashCode();
            if (HIID != null)
            {
                for (int i = 0; i < HIID.Length; i++)
                {
                    hash = (hash * 7) + HIID[i];
                }
            }
            return hash;
        }

        //We Check by default like we did before TDI could mean now Firmware Build otherwise use the Static FirmwareRevision get like the Fitting code does
        public bool TDIMajorsAreEqual(string firmwareRevision)
        {
            return TDIMajorAreEqual(FirmwareRevision, firmwareRevision);
        }

        public static bool TDIMajorAreEqual(string firmwareRevision1, string firmwareRevision2)
        {
            // GetTDIVersion returns null for blank or unparsable input; two such revisions compare
            // equal.
            return GetTDIVersion(firmwareRevision1)?.Major == GetTDIVersion(firmwareRevision2)?.Major;
        }

        public bool TDIMinorsAreEqual(string firmwareRevision)
        {
            return TDIMinorsAreEqual(FirmwareRevision, firmwareRevision);
        }

        public static bool TDIMinorsAreEqual(string firmwareRevision1, string firmwareRevision2)
        {
            // As with majors, two blank or unparsable revisions compare equal.
            return GetTDIVersion(firmwareRevision1)?.Minor == GetTDIVersion(firmwareRevision2)?.Minor;
        }

        public bool CDIVersionIsEqual(string firmwareRevision)
        {
            return CDIVersionIsEqual(FirmwareRevision, firmwareRevision);
        }

        public static bool CDIVersionIsEqual(string firmwareRevision1, string firmwareRevision2)
        {
            // Compares the parsed Build components; two unparsable revisions both give 0 and count
            // as equal.
            return GetFWVersionToCDIOrFDIVersion(firmwareRevision1, true) == GetFWVersionToCDIOrFDIVersion(firmwareRevision2, true);
        }

        // convert to 4 decimal point value: Dooku: Major.Minor.2.4 : Ex 1.0.2.1
        private static readonly int DookuVersionOffsetMajor = 2; //Used from Dooku-2 onwards.
        private static readonly int Dooku1p1VersionOffsetMajor = 3; //Used from Dooku-1.1. onwards.
        private static readonly int DookuVersionOffsetMinor = 4; //Used from Dooku-2 onwards.
        private static readonly int Dooku1p1VersionOffsetMinor = 5; //Used from Dooku-1.1. onwards.
        private static readonly int DookuVersionLength = 2;
        private static readonly int DookuDeviceModelOffset = 1;
        private static readonly int DookuDeviceModelLength = 1;

        // convert to 4 decimal point value: Palpatine: Major.Minor.2.4 : Ex 1.0.2.1
        private static readonly int Palpatine6VersionOffsetMajor = 6;
        private static readonly int Palpatine6VersionOffsetMinor = 7;
        private static readonly int Palpatine6VersionLength = 1;

        /// <summary>
        /// Only ConvertFirmwareToCDIOrFDIVersion requires this exact length.
        /// </summary>
        private static readonly int FirmwareVersionLength = 11;

        /// <summary>
        /// Offsets into the eight characters after the 'C' in the 11-character layout.
        /// </summary>
        private const int cdiDigitsStart = 4;
        private const int fdiDigitsStart = 6;
        private const int fdiCdiLength = 2;
    }
}

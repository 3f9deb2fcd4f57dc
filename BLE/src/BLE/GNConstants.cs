using System;

namespace BLE
{
    /// <summary>
    /// Services, characteristics and timings of the hearing-instrument link. The 16-bit services
    /// are the ones the advertisement parser names (HIAdvertisementPackage); Bluetooth SIG
    /// assigned numbers are used where a standard service exists; the side characteristic is the
    /// one the connection manager reads. No file holds the vendor characteristics, so they take
    /// numbers of this build under the vendor base of AccessoryConstants; the GATT description
    /// files and the instrument stand-in use the same numbers.
    /// </summary>
    public static class GNConstants
    {
        private const string VendorBase = "E0262760-08C2-11E1-9073-0E8AC72E";

        public static readonly Guid GNService = Short(HIAdvertisementPackage.GNH_SERVICE_UUID);
        public static readonly Guid OTCService = Short(HIAdvertisementPackage.OTC_SERVICE_UUID);
        public static readonly Guid ASHAService = Short(HIAdvertisementPackage.ASHA_SERVICE_UUID);
        public static readonly Guid DeviceInformation = Short(0x180A);
        public static readonly Guid FirmwareRevision = Short(0x2A26);
        public static readonly Guid GNBatteryLevel = Short(0x2A19);
        public static readonly Guid BroadcastAudioScanService = Short(0x184F);

        public static readonly Guid LeaSide = new Guid("8D17AC2F-1D54-4742-A49A-EF4B20784EB3");

        public static readonly Guid LeaService = Vendor(0xB000);
        public static readonly Guid P5Service = Vendor(0xB100);
        public static readonly Guid FITService = Vendor(0xB200);
        public static readonly Guid FitProtocolConfig = Vendor(0xB201);

        public static readonly Guid GNCommand = Vendor(0xB301);
        public static readonly Guid GNNotify = Vendor(0xB302);
        public static readonly Guid GNVersion = Vendor(0xB303);
        public static readonly Guid GNTrustedAppChallenge = Vendor(0xB304);
        public static readonly Guid GNSecurityCap = Vendor(0xB305);
        public static readonly Guid GNPublicKey = Vendor(0xB306);
        public static readonly Guid GNPasscodeAttemptsLeft = Vendor(0xB307);

        public static readonly Guid DFUService = Vendor(0xB400);
        public static readonly Guid DFUCommand = Vendor(0xB401);
        public static readonly Guid DFUNotify = Vendor(0xB402);
        public static readonly Guid DFUVersion = Vendor(0xB403);
        public static readonly Guid DFUTrustedAppChallenge = Vendor(0xB404);
        public static readonly Guid DFUSecurityCap = Vendor(0xB405);
        public static readonly Guid DFUPublicKey = Vendor(0xB406);
        public static readonly Guid DFUPasscodeAttemptsLeft = Vendor(0xB407);

        /// <summary>
        /// The first three bytes of the instruments' Bluetooth addresses, as "AA:BB:CC".
        /// </summary>
        public const string GNBluetoothMacOUI = "02:6E:47";

        /// <summary>
        /// MTU asked for on every connect, and the larger one for bulk transfers.
        /// </summary>
        public const uint NormalMTU = 185;
        public const uint LargeMTU = 247;

        /// <summary>
        /// Wait after connecting to a bonded device before service discovery, and between two bonds.
        /// </summary>
        public const int PostConnectDelayInMs = 1000;
        public const int BondingDelay = 2000;

        private static Guid Short(ushort id) => new Guid("0000" + id.ToString("X4") + "-0000-1000-8000-00805F9B34FB");

        private static Guid Vendor(ushort id) => new Guid(VendorBase + id.ToString("X4"));
    }
}

/*
 * Decides whether message integrity checking is used for a platform by combining a process-wide
 * switch, two firmware characteristics and the platform's interface type. InitializeAsync must run
 * before MicEnabled or ToString. It reads the firmware string and the fit protocol byte that fills
 * _gnMessageIntegrityCheck, which is null until then.
 */
using System;
using System.Text;
using BLE;
using Common.Logging;
using BLE.HI.GN;
using CyveZo.XPlatform.Transform.Parsers;

namespace BLE.HI
{
    public class MicSecurityConfiguration : PlatformProperty
    {
        private readonly IHIPlatform _owner;
        private readonly IBLECharacteristics _firmwareCharacteristic;
        private readonly IBLECharacteristics _fitProtocolCharacteristic;
        /// <summary>
        /// Null until InitializeAsync runs, so IsPlatformSupportingMic and ToString throw
        /// NullReferenceException before that.
        /// </summary>
        private GNMessageIntegrityCheck _gnMessageIntegrityCheck;

        private Version _firmwareVersion;
        private const int Hassium1_1_MajorVersion = 9;
        
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<MicSecurityConfiguration>();

        /// <summary>
        /// Static, so turning it off disables MIC for every instance at once.
        /// </summary>
        public static bool SdkSupportsMic { get; set; } = true;
        
        private bool IsPlatformSupportingMic => _gnMessageIntegrityCheck.MicEnabled;

        public MicSecurityConfiguration(IHIPlatform owner, IBLECharacteristics firmwareCharacteristic, IBLECharacteristics fitProtocolCharacteristic)
        {
            _owner = owner;
            _firmwareCharacteristic = firmwareCharacteristic;
            _fitProtocolCharacteristic = fitProtocolCharacteristic;
        }

        public async System.Threading.Tasks.Task InitializeAsync()
        {
            await ReadFirmwareCharacteristicAsync();
            await ReadFitProtocolConfigCharacteristicAsync();
        }

        /// <summary>
        /// True only when the switch is on, both characteristics exist, the fit protocol byte
        /// reports MIC, and the platform is newer than Hassium1_0 or exposes the OTC service. A
        /// missing characteristic returns false before _gnMessageIntegrityCheck is touched.
        /// </summary>
        public bool MicEnabled()
        {
            if (!SdkSupportsMic)
            {
                return false;
            }

            if (_firmwareCharacteristic == null || _fitProtocolCharacteristic == null)
            {
                return false;
            }

            if (IsPlatformSupportingMic)
            {
                if (IsHassium1_1_OrNewer() || IsMystique())
                {
                    return true;
                }
            }

            return false;
        }
      
        private bool IsHassium1_1_OrNewer()
        {
            // Relies on the numeric order of HIInterfaceType. Dooku2 qualifies only with a parsed
            // firmware major of at least 9, so 9.x gives true while 8.x or an unparsed string
            // gives false.
            return ((int)_owner.InterfaceType > (int)HIInterfaceType.Hassium1_0) ||
                   (_owner.InterfaceType == HIInterfaceType.Dooku2 && _firmwareVersion != null && _firmwareVersion.Major >= Hassium1_1_MajorVersion);
        }

        private bool IsMystique()
        {
            // Looks at services already held by the device, without new discovery.
            return _owner.Device.Services.FindIndex(x => x.UUID == GNConstants.OTCService) != -1;
        }

        private async System.Threading.Tasks.Task ReadFirmwareCharacteristicAsync()
        {
            if (_firmwareCharacteristic != null)
            {
                await _firmwareCharacteristic.Read();
                // The whole characteristic value is decoded as UTF-8 before parsing; the log
                // argument is deferred so the version is formatted only if trace output is
                // written.
                if (DeviceFirmwareVersionParser.TryParseFirmwareVersionString(Encoding.UTF8.GetString(_firmwareCharacteristic.Data, 0, _firmwareCharacteristic.Data.Length), out _firmwareVersion))
                    logger.Trace("Parsed firmware {0}", new LogArgumentDeferred(() => _firmwareVersion));
                else
                    logger.Trace("Unable to parse firmware");
            }
            else
                logger.Trace("Unable to read Firmware Characteristic");
        }

        private async System.Threading.Tasks.Task ReadFitProtocolConfigCharacteristicAsync()
        {
            if (_fitProtocolCharacteristic != null)
            {
                await _fitProtocolCharacteristic.Read();
                logger.Trace("fitProtocolConfig {0}", new LogArgumentDeferred(() => BitConverter.ToString(_fitProtocolCharacteristic.Data)));
                
                // Only the first byte of the value feeds the integrity check state.
                _gnMessageIntegrityCheck = new GNMessageIntegrityCheck(_fitProtocolCharacteristic.Data[0]);
                
                logger.Trace("Message Integrity Check state {0}", _gnMessageIntegrityCheck.CompatibilityState);
            }
            else
            {
                // Without the characteristic, the state is built from 0 so ToString still has a
                // value.
                _gnMessageIntegrityCheck = new GNMessageIntegrityCheck(0);
                logger.Trace("Message Integrity Check not supported by HI firmware");
            }
        }

        public override string ToString()
        {
            return $"HI MIC Mode: {_gnMessageIntegrityCheck.CompatibilityState}";
        }
    }
}

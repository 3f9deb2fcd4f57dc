/*
 * Derives a MIC mode from the two low bits of a security capabilities byte and lets a flag force
 * that mode off.
 */
using System;

namespace BLE.HI.GN
{
    public class GNMessageIntegrityCheck : PlatformProperty
    {
        public enum MicCompatibilityState
        {
            NotSupported = 0,
            BackwardsCompatible = 1,
            MicRequired = 2,
        }

        private const uint MicBitmask = 0x03; // bits 0x01 and 0x02
        private MicCompatibilityState _state;

        public GNMessageIntegrityCheck(byte securityCapabilities)
        {
            // Only the two low bits count. For example, 0x05 & 0x03 = 1 gives BackwardsCompatible
            // and 0x06 gives MicRequired, while both bits set (3) or neither falls to
            // NotSupported.
            switch (securityCapabilities & MicBitmask)
            {
                case (uint)MicCompatibilityState.BackwardsCompatible: _state = MicCompatibilityState.BackwardsCompatible; break;
                case (uint)MicCompatibilityState.MicRequired: _state = MicCompatibilityState.MicRequired; break;
                default: _state = MicCompatibilityState.NotSupported; break;
            }
        }

        public MicCompatibilityState CompatibilityState
        {
            get 
            {
                // FlagMicDisabled takes precedence over the capabilities, so MicEnabled is false
                // while it is set, yet the stored mode is kept for when it is cleared.
                return FlagMicDisabled ? MicCompatibilityState.NotSupported : _state;
            }
        }
        
        public bool MicEnabled
        {
            get 
            {
                return CompatibilityState != MicCompatibilityState.NotSupported;
            }
        }

        public bool FlagMicDisabled
        {
            get;
            set;
        }

        public override string ToString()
        {
            return String.Format("HI MIC Mode: {0}", CompatibilityState.ToString());
        }
    }
}

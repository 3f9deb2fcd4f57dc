/*
 * Decodes the message integrity check support level from the low two bits of a security
 * capabilities byte when the object is constructed. The result is fixed for the object's life.
 * MicEnabled is true for any state other than NotSupported.
 */
namespace CyveZo.App.HI.GN
{
    public class GNMessageIntegrityCheck
    {
        /// <summary>
        /// Only bits 0 and 1 matter; the higher bits of the capabilities byte are ignored.
        /// </summary>
        private const uint MicBitmask = 0x03;

        public enum MicCompatibilityState
        {
            NotSupported = 0x00,
            BackwardsCompatible = 0x01,
            MicRequired = 0x02 
        }

        public GNMessageIntegrityCheck(byte securityCapabilities)
        {
            var micState = (uint)securityCapabilities & MicBitmask;
            MicCompatibilityState state;

            switch (micState)
            {
                case 0x01:
                    state = MicCompatibilityState.BackwardsCompatible;
                    break;
                case 0x02:
                    state = MicCompatibilityState.MicRequired;
                    break;
                // A masked value of 0x03, with both bits set, also lands here, so for example
                // capabilities 0x07 give NotSupported.
                default:
                    state = MicCompatibilityState.NotSupported;
                    break;
            }
            CompatibilityState = state;
        }

        public MicCompatibilityState CompatibilityState { get; }

        public bool MicEnabled
        {
            get { return MicCompatibilityState.NotSupported != CompatibilityState; }
        }
    }
}

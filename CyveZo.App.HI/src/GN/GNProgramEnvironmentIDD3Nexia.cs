/*
 * Uses the same decoding as its base but with four presets, so the data must be 16 bytes and only
 * P1 to P4 are listed.
 */
namespace BLE.HI.GN
{
    public class GNProgramEnvironmentIDD3Nexia : GNProgramEnvironmentID
    {
        protected override int NbOfHIPresets
        {
            get { return 4; }
        }
    }
}

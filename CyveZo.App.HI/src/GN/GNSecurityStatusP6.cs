namespace BLE.HI.GN
{
    /// <summary>
    /// P6 encodes pairing as bits instead of a single value.
    /// </summary>
    public class GNSecurityStatusP6 : GNSecurityStatus
    {
        public override bool IsPaired
        {
            get
            {
                // Bits 0 + 2 both equal to 1 means it is paired.
                return (GetSecurityStatus() & 0b101) == 0b101;
            }
        }
    }
}

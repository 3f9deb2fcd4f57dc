/*
 * OutstandingWait with one added InProcess flag that callers can set.
 */
namespace BLE.HI
{
    internal class TrustedBondOutstandingWait : OutstandingWait
    {
        public bool InProcess { get; set; }
    }
}

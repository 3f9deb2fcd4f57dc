/*
 * An OutstandingWait that also carries a settable InProcess flag.
 */
namespace CyveZo.App.HI
{
    internal class TrustedBondOutstandingWait : OutstandingWait
    {
        public bool InProcess { get; set; }
    }
}

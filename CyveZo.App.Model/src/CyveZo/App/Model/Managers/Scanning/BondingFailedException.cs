/*
 * Signals a failed bonding and carries no message or inner exception.
 */
using System;

namespace Model.Managers.Scanning
{
    public class BondingFailedException : Exception
    {
        public BondingFailedException()
        {
        }
    }
}

using System;

namespace Common
{
    /// <summary>
    /// A call that needs the network was made while the phone has none.
    /// </summary>
    public class NoNetworkException : Exception
    {
        public NoNetworkException() : base("No network available")
        {
        }
    }
}

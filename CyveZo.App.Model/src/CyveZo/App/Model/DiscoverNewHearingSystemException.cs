/*
 * Declares two exception types, DiscoverNewHearingSystemException and TerminateDiscoveryException,
 * which add nothing beyond the three standard constructors: none, a message, and a message with an
 * inner exception.
 */
using System;

namespace Model
{
    public class DiscoverNewHearingSystemException : Exception
    {
        public DiscoverNewHearingSystemException() { }
        public DiscoverNewHearingSystemException(string message) : base(message) { }
        public DiscoverNewHearingSystemException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class TerminateDiscoveryException : Exception
    {
        public TerminateDiscoveryException() { }
        public TerminateDiscoveryException(string message) : base(message) { }
        public TerminateDiscoveryException(string message, Exception innerException) : base(message, innerException) { }
    }

}

using System;

namespace Common
{
    /// <summary>
    /// An operation asked for in a state that does not allow it.
    /// </summary>
    public class InvalidStateException : Exception
    {
        public InvalidStateException()
        {
        }

        public InvalidStateException(string message) : base(message)
        {
        }
    }
}

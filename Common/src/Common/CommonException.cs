using System;

namespace Common
{
    /// <summary>
    /// Base of the exceptions that the libraries throw, so shared handlers can catch them together.
    /// </summary>
    public class CommonException : Exception
    {
        public CommonException()
        {
        }

        public CommonException(string message)
            : base(message)
        {
        }

        public CommonException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

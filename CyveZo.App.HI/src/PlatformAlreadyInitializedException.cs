namespace CyveZo.App.HI
{
    using System;

    /// <summary>
    /// Exception thrown when platform is already initialized
    /// </summary>
    public class PlatformAlreadyInitializedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformAlreadyInitializedException"/> class.
        /// </summary>
        public PlatformAlreadyInitializedException()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformAlreadyInitializedException"/> class.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        public PlatformAlreadyInitializedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformAlreadyInitializedException"/> class.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// <param name="innerException">
        /// The inner Exception
        /// </param>
        public PlatformAlreadyInitializedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

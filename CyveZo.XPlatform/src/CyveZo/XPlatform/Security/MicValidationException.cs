using System;

namespace CyveZo.XPlatform.Security
{
    /// <summary>
    /// A message whose integrity check does not match its content.
    /// </summary>
    public class MicValidationException : Exception
    {
        public MicValidationException(string message)
            : base(message)
        {
        }
    }
}

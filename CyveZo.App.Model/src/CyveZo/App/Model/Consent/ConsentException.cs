/*
 * An exception that carries a ConsentState alongside its message. The shorter constructors pass
 * null for the message and the inner exception to the three-argument one.
 */
using System;

namespace CyveZo.App.Model.Consent
{
    public class ConsentException : Exception
    {
        ConsentState state;

        public ConsentException(ConsentState type)
          : this(type, null) { }

        public ConsentException(ConsentState type, string message)
            : this(type, message, null) { }

        public ConsentException(ConsentState type, string message, Exception inner)
            : base(message, inner)
        {
            this.state = type;
        }

        public ConsentState State
        {
            get { return state; }
            // The setter is private, so State is fixed when the exception is constructed.
            private set { this.state = value; }
        }
    }
}

/*
 * An exception that carries a ConsentState. The shorter constructors chain into the three-argument
 * one, which stores the state given as type and passes the message and inner exception to the
 * base.
 */
using System;

namespace Model.Consent
{
    public class ConsentException : Exception
    {
        ConsentState state;
        
        public ConsentException(ConsentState type) : this(type, null)
        {
        }

        public ConsentException(ConsentState type, string message) : this(type, message, null)
        {
        }

        public ConsentException(ConsentState type, string message, Exception inner) : base(message, inner)
        {
            state = type;
        }

        public ConsentState State 
        { 
            get => state; 
            private set => state = value;
        }
    }
}

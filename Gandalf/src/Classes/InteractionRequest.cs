/*
 * Lets a caller ask a view for user interaction by raising an event whose arguments carry a
 * context and a callback. The handler calls Callback to hand the context, for example a
 * Confirmation with Confirmed set, back to the requester.
 */
using System;

namespace Gandalf.Classes
{
    public class InteractionRequestedEventArgs : EventArgs
    {
        public Action Callback { get; private set; }
        public Object Context { get; private set; }

        public InteractionRequestedEventArgs(Object context, Action callback)
        {
            Context = context;
            Callback = callback;
        }
    }

    public class InteractionRequest<T> : IInteractionRequest
    {
        public event EventHandler Raised;

        public void Raise(T context, Action<T> callback)
        {
            EventHandler handler = Raised;
            if (handler != null)
            {
                // The lambda captures context, so the same object the handler changed is passed to
                // the caller's callback.
                handler(this, new InteractionRequestedEventArgs(context, () => { callback(context); }));
            }
        }

    }

    public class Confirmation
    {
        public string Message { get; private set; }
        public bool Confirmed { get; set; }

        public Confirmation(string message)
        {
            Message = message;
        }
    }
}

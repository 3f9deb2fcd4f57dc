// Stand-in for Mono.Android (not served): Android.Text.AfterTextChangedEventArgs, the text after a change.
using System;

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(string editable)
        {
            Editable = editable;
        }

        public string Editable { get; }
    }
}

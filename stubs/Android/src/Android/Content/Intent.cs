// Stand-in for Mono.Android (not served): Android.Content.Intent, an action with extras.
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Intent PutExtra(string name, IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public IParcelable GetParcelableExtra(string name) =>
            _extras.TryGetValue(name, out var value) ? value as IParcelable : null;
    }
}

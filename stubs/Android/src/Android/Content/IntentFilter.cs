// Stand-in for Mono.Android (not served): Android.Content.IntentFilter, the actions a receiver takes.
using System.Collections.Generic;

namespace Android.Content
{
    /// <summary>
    /// Holds the added actions in a list, accepting a null action, unlike Android's addAction,
    /// which throws on null.
    /// </summary>
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        public bool HasAction(string action) => _actions.Contains(action);
    }
}

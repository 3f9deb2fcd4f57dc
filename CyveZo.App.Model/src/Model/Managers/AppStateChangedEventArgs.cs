/*
 * Event data that pairs the previous and the current app state. Both Changed flags compare the two
 * states, so Old and New must be non-null before either flag is read.
 */
using System;

namespace Model.Managers
{
    public class AppStateChangedEventArgs : EventArgs
    {
        public readonly IAppState Old;
        public readonly IAppState New;

        public bool IsAppActiveChanged => Old.IsAppActive != New.IsAppActive;
        public bool IsAppFocusedChanged => Old.IsAppFocused != New.IsAppFocused;
        
        
        public AppStateChangedEventArgs(IAppState oldState, IAppState newState)
        {
            Old = oldState;
            New = newState;
        }
    }
}

using System;

namespace CyveZo.App.Model.Managers
{
    /// <summary>
    /// Provides data for the AppStateChanged event that is raised by the IAppStateService.
    /// </summary>
    public class AppStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the previous <see cref="IAppState"/>.
        /// </summary>
        public IAppState Old { get; }

        /// <summary>
        /// Gets the updated <see cref="IAppState"/>.
        /// </summary>
        public IAppState New { get; }

        /// <summary>
        /// Determines if the state managed by the <see cref="IAppState.IsAppActive"/> has changed.
        /// </summary>
        public bool IsAppActiveChanged => this.Old.IsAppActive != this.New.IsAppActive;

        /// <summary>
        /// Determines if the state managed by the <see cref="IAppState.IsAppFocused"/> has changed.
        /// </summary>
        public bool IsAppFocusedChanged => this.Old.IsAppFocused != this.New.IsAppFocused;

        /// <summary>
        /// Initializes a new instance of type <see cref="AppStateChangedEventArgs"/>.
        /// </summary>
        public AppStateChangedEventArgs(IAppState oldState, IAppState newState)
        {
            // Both states are stored as given; the Changed properties read members of both, so
            // neither may be null when they are used.
            this.Old = oldState;
            this.New = newState;
        }
    }
}

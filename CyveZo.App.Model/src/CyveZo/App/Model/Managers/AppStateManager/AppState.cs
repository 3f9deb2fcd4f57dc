/*
 * Immutable value holding whether the app is active and whether it is focused. Two states are
 * equal when both flags match, and a state also compares equal to any IAppState carrying the same
 * flags.
 */
using System;

namespace CyveZo.App.Model.Managers.AppStateManager
{
    public struct AppState : IAppState, IEquatable<AppState>
    {
        public AppState(bool isAppActive, bool isAppFocused) =>
            (IsAppActive, IsAppFocused) = (isAppActive, isAppFocused);

        public bool IsAppActive { get; }

        public bool IsAppFocused { get; }

        /// <summary>
        /// A null other yields false, because comparing a bool with a null bool? is false.
        /// </summary>
        public bool Equals(IAppState other) => IsAppActive == other?.IsAppActive && IsAppFocused == other?.IsAppFocused;

        public bool Equals(AppState other) => Equals((IAppState)other);

        public override bool Equals(object obj) => obj is IAppState other ? Equals(other) : base.Equals(obj);

        public override int GetHashCode() => (unchecked(128891827 * -1521134295) + IsAppActive.GetHashCode()) * -1521134295 + IsAppFocused.GetHashCode();

        public static bool operator ==(AppState left, IAppState right) => ReferenceEquals(left, right) || left.Equals(right);

        public static bool operator !=(AppState left, IAppState right) => !(left == right);
    }
}

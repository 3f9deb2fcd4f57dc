/*
 * An immutable snapshot of whether the app is active and focused, set once in the constructor.
 */
namespace Model.Managers
{
    public class AppState : IAppState
    {
        public bool IsAppActive { get; }
        public bool IsAppFocused { get; }

        public AppState(bool isAppActive, bool isAppFocused)
        {
            IsAppActive = isAppActive;
            IsAppFocused = isAppFocused;
        }
    }
}

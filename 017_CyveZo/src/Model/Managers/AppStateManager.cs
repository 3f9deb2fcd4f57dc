using System;
using static Common.Logging.LogProvider;

namespace Model.Managers
{
    public class AppStateManager : IAppStateManager
    {
        private static readonly Common.Logging.ILogger logger = LogManager.GetLogger(typeof(AppStateManager));

        private bool _started;

        public bool IsAppActive { get; protected set; }
        public bool IsAppFocused { get; protected set; }

        public event EventHandler<AppStateChangedEventArgs> AppStateChanged;

        public virtual void OnStart()
        {
            logger.Info("Starting AppStateManager");

            _started = true;
            ChangeState(true, IsAppFocused);
        }

        public virtual void OnSleep()
        {
            ChangeState(false, IsAppFocused);
        }

        public virtual void OnResume()
        {
            ChangeState(_started, IsAppFocused);
        }

        public virtual void OnFocus()
        {
            ChangeState(IsAppActive, true);
        }

        public virtual void OnLostFocus()
        {
            ChangeState(IsAppActive, false);
        }

        protected virtual void ChangeState(bool isAppActive, bool isAppFocused)
        {
            if (!_started)
            {
                return;
            }

            if (isAppActive != IsAppActive || isAppFocused != IsAppFocused)
            {
                if (isAppActive != IsAppActive)
                {
                    logger.Trace($"IsAppActive changed to {isAppActive}");
                }

                if (isAppFocused != IsAppFocused)
                {
                    logger.Trace($"IsAppFocused changed to {isAppFocused}");
                }

                var oldAppState = new AppState(IsAppActive, IsAppFocused);

                IsAppActive = isAppActive;
                IsAppFocused = isAppFocused;

                OnAppStateChanged(oldAppState, this);
            }
        }

        protected virtual void OnAppStateChanged(IAppState oldState, IAppState newState)
        {
            if (!_started)
            {
                return;
            }

            AppStateChanged?.Invoke(this, new AppStateChangedEventArgs(oldState, this));
        }
    }
}

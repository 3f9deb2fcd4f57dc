/*
 * Turns per-screen resume and lost-focus calls into app-wide focus changes by keeping a running
 * count in _balance.
 */
using Common.Logging;

namespace Gandalf.Droid.Platform.AppState
{
    public class AppStateDroidManager : Model.Managers.AppStateManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<AppStateDroidManager>();
        private int _balance = 0;
        
        public override void OnResume()
        {
            logger.Trace("OnResume {0} to {1}", _balance, _balance + 1);

            _balance++;

            // Only the step from 0 to 1 reports focus, so a second screen resuming raises nothing
            // new.
            if (_balance == 1)
            {
                base.OnFocus();
            }
        }

        public override void OnLostFocus()
        {
            logger.Trace("OnLostFocus {0} to {1}", _balance, _balance - 1);

            if (_balance > 0)
            {
                _balance--;
            }

            // The count never drops below 0, so an unmatched lost-focus call at 0 still reaches
            // base.OnLostFocus; for example, two resumes followed by two lost-focus calls report
            // focus lost only on the second.
            if (_balance == 0)
            {
                base.OnLostFocus();
            }
        }
    }
}

/*
 * Startup rule that starts nudging once the onboarding prompt has been shown and the nudging intro
 * has not. Starting only records a UTC start time and flushes settings. Whether the rule runs in
 * demo mode is itself a user setting.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class NudgingRule : IRuleAsync
    {
        private readonly Persistence.IPersistenceManager _persistenceManager;

        public NudgingRule(Persistence.IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        public bool ShowInDemoMode => _persistenceManager.GetUserSettingAsBool("settings.nudging.in.demo.mode");

        public Task<bool> ExecuteAsync()
        {
            KickOffNudgingProcess();
            return Task.FromResult(true);
        }

        public Task<bool> IsMatchAsync()
        {
            bool onboardingPromptIsShown = _persistenceManager.GetUserSettingAsBool("settings.oboarding.prompt.shown");
            bool nudgingFinished = _persistenceManager.GetUserSettingAsBool("settings.nudging.intro.shown");

            // It matches only when the onboarding flag is true and the intro flag is false; every
            // other combination gives false.
            return Task.FromResult(onboardingPromptIsShown && nudgingFinished == false);
        }

        private void KickOffNudgingProcess()
        {
            // The timestamp is UTC formatted in invariant culture, so the device locale doesn't
            // change it. The flush writes it out at once.
            _persistenceManager.SetUserSetting("settings.nudging.time.stamp", DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            _persistenceManager.FlushUserSettings();
        }
    }
}

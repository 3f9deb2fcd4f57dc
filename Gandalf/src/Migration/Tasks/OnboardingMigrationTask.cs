/*
 * Moves two stored boolean onboarding settings to new keys by copying each value and then deleting
 * the old key.
 */
using Persistence;

namespace Gandalf.Migration.Tasks
{
    public class OnboardingMigrationTask : IMigrationTask
    {
        private readonly IPersistenceManager _persistenceManager;

        public OnboardingMigrationTask(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager;
        }

        /// <summary>
        /// The task applies while either old key still holds a value, so a run that moved both
        /// leaves nothing for the next check to find.
        /// </summary>
        public bool IsApplicable() {

            if (_persistenceManager.GetUserSettingAsBoolNullable("settings.nboarding.shown") != null)
            {
                return true;
            }
            
            if (_persistenceManager.GetUserSettingAsBoolNullable("settings.onboarding.isallowed") != null)
            {
                return true;
            }

            return false;
        }

        public void Execute()
        {
            MigrateBoolSetting("settings.onboarding.isallowed", "settings.onboarding.prompt.isallowed");
            MigrateBoolSetting("settings.nboarding.shown", "settings.oboarding.prompt.shown");
        }

        /// <summary>
        /// The value is written before the old key is deleted. An absent old key writes nothing, so
        /// a value already under the new key is kept.
        /// </summary>
        private void MigrateBoolSetting(string oldKey, string newKey)
        {
            var result = _persistenceManager.GetUserSettingAsBoolNullable(oldKey);
            if (result != null)
            {
                _persistenceManager.SetUserSetting(newKey, result.Value);
                _persistenceManager.DeleteUserSetting(oldKey);
            }
        }
    }
}

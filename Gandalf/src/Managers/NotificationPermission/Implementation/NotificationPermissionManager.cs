/*
 * Base notification-permission manager. It keeps the entry-flow prompt flag in user settings and
 * gives default answers that subclasses can override. By default the settings status, and so
 * PermissionIsDecided, report true, while the dialog and the authentication request report false
 * without showing anything.
 */
using System.Threading.Tasks;
using Gandalf.ViewModels.OpenTok;
using Plugin.Battery.Abstractions;
using Plugin.Permissions.Abstractions;
using Persistence;

namespace Gandalf.Managers.NotificationPermission.Implementation
{
    public class NotificationPermissionManager : INotificationPermissionManager
    {
        private readonly IPersistenceManager _persistenceManager;

        public NotificationPermissionManager(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager;
        }

        /// <summary>
        /// Each get and set goes straight to the persistence manager; nothing is cached in this
        /// class.
        /// </summary>
        public bool DidPromptForPreNotificationPermissionDuringEntryFlow
        {
            get { return _persistenceManager.GetUserSettingAsBool(PersistenceConstants.DidPromptForPreNotificationPermissionDuringEntryFlow); }
            set { _persistenceManager.SetUserSetting(PersistenceConstants.DidPromptForPreNotificationPermissionDuringEntryFlow, value); }
        }

        /// <summary>
        /// Allowed notifications are a decision made; otherwise the platform tells a denial apart
        /// from a question not yet asked.
        /// </summary>
        public virtual Task<bool> PermissionIsDecided()
        {
            // Overriding CheckNotificationSettingsStatus also changes this result, unless this
            // method is overridden as well.
            return CheckNotificationSettingsStatus();
        }

        public virtual Task<bool> CheckNotificationSettingsStatus()
        {
            return Task.FromResult(true);
        }

        public virtual Task<bool> ShowTurnOnNotificationsDialog()
        {
            return Task.FromResult(false);
        }

        public virtual Task<bool> RequestAuthentication()
        {
            return Task.FromResult(false);
        }
    }
}

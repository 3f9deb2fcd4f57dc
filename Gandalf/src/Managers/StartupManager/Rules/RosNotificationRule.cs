/*
 * Startup rule that handles ROS remote notifications waiting to be dealt with. It matches when
 * IVoipManager isn't bound and there is either an unhandled notification or one pending since the
 * stored check time. Executing handles at most one notification per notification type, stores a
 * new check time and then clears the unhandled notifications.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Gandalf.Managers.NotificationPermission;
using Gandalf.Managers.VoipManager;
using Gandalf.ROS;
using Common.Logging;

namespace Gandalf.Managers.StartupManager.Rules
{
	public class RosNotificationRule : IRuleAsync
	{
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RosNotificationRule>();

        const string _latestCheckUtcTimeKey = "Gandalf.ROS.RosNotificationRule.LatestCheckUtcTimeKey";

	    readonly INotificationCreationManager _notificationCreationManager;
	    readonly Persistence.IPersistenceManager _persistenceManager;
        readonly IRosNotificationChecker _rosNotificationChecker;
	    readonly IVoipManager _voipManager;
        readonly Cloud.ICloudManager _cloudManager;

        public RosNotificationRule(INotificationCreationManager notificationCreationManager, Persistence.IPersistenceManager persistenceManager, IRosNotificationChecker rosNotificationChecker,
            IVoipManager voipManager, Cloud.ICloudManager cloudManager)
	    {
            _notificationCreationManager = notificationCreationManager;
	        _persistenceManager = persistenceManager;
            _rosNotificationChecker = rosNotificationChecker;
	        _voipManager = voipManager;
            _cloudManager = cloudManager;
	    }

        public bool ShowInDemoMode => false;

	    public Task<bool> ExecuteAsync()
        {
            // The old check time is read before being overwritten with now, so the pending search
            // still covers the time since the previous stored check. Swapping these two lines
            // would empty that window.
            var latestCheck = GetLatestCheck();
            SetLatestCheck(DateTime.UtcNow);

            foreach (RosRemoteNotificationType value in Enum.GetValues(typeof(RosRemoteNotificationType)))
            {
                // For each type, a pending notification wins. Only when none is found is the first
                // unhandled notification of that type used.
                RosRemoteNotificationInfo info = _rosNotificationChecker.GetFirstPendingRosRemoteNotificationInfo(value, latestCheck).Result;
                if (info == null)
                {
                    info = _rosNotificationChecker.GetFirstUnhandledRosRemoteNotificationInfo(value).Result;
                }

                if (info != null)
                {
                    logger.Trace("Handle pending RosNotification of type {0}", info.ToString());

                    // Handled as if the app were active, because ActiveApplicationStateReporter always reports
                    // IsApplicationActive as true.
                    RosNotificationHelper.HandleNotification(new ActiveApplicationStateReporter(), info, null, true);
                }
            }

            // This runs after the loop, so the unhandled lookups above still see those
            // notifications.
            _rosNotificationChecker.ClearUnhandledNotifications();        
            
            return Task.FromResult<bool>(true);
		}

	    public Task<bool> IsMatchAsync()
        {
            // While bound, the rule never matches, whatever notifications are waiting.
            if (_voipManager.IsBound)
            {
                logger.Trace("LA IsBound.");
                return Task.FromResult(false);
            }

		    if (_rosNotificationChecker.GetFirstUnhandledRosRemoteNotificationInfo().Result != null)
		    {
                logger.Trace("One or more notifications has been received while the app was in foreground or or was tapped by the user.");
		        return Task.FromResult(true);
		    }

		    if (_rosNotificationChecker.GetFirstPendingRosRemoteNotificationInfo(GetLatestCheck()).Result != null)
		    {
                logger.Trace("One or more new notifications was found in Control Center.");
                return Task.FromResult(true);
		    }

            return Task.FromResult(false);
        }

	    private DateTime GetLatestCheck()
	    {
	        var latestCheckUtcTime = _persistenceManager.GetUserSettingAsString(_latestCheckUtcTimeKey);
	        if(string.IsNullOrEmpty(latestCheckUtcTime))
	        {
	            // With no stored time, DateTime.MinValue is the cut-off on the first check.
	            return DateTime.MinValue;
	        }

	        return DateTime.Parse(latestCheckUtcTime, CultureInfo.InvariantCulture);
	    }

	    private void SetLatestCheck(DateTime dt)
	    {
	        // Invariant culture on both write and parse lets the string round-trip under any
	        // device locale. That format keeps whole seconds only.
	        _persistenceManager.SetUserSetting(_latestCheckUtcTimeKey, dt.ToString(CultureInfo.InvariantCulture));
	    }

	    /// <summary>
	    /// Given to the notification helper so handling runs as if the app were active.
	    /// </summary>
	    public class ActiveApplicationStateReporter : IApplicationStateReporter
	    {
	        public bool IsApplicationActive => true;
	    }
	}
}

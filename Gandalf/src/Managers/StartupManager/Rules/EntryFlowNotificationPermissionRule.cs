/*
 * A startup rule that shows the notification permission screen once, just before the entry flow
 * would launch, when the permission is still undecided. ExecuteAsync subscribes to the screen's
 * will-close message before navigating, then returns the Wait() task. The close handler
 * unsubscribes, sets the manager's prompted flag and calls Complete(). IsMatchAsync checks that
 * flag, so after the first close the rule no longer matches.
 */
using Gandalf.Cross.Events;
using Gandalf.Managers.NotificationPermission;
using Gandalf.ViewModels.Base;
using MvvmCross.Core.Navigation;
using MvvmCross.Plugins.Messenger;
using System;
using System.Threading.Tasks;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class EntryFlowNotificationPermissionRule : RuleAsync
    {
        #region Private

        private readonly IMvxMessenger _messenger;
        private readonly IStartupManager _startupManager;
        private readonly INotificationPermissionManager _notificationPermissionManager;
        private readonly IMvxNavigationService _mvxNavigationService;
        private MvxSubscriptionToken _subscriptionToken;
        /// <summary>
        /// Persisted through the notification permission manager, so the "already prompted" state
        /// lives outside this rule instance.
        /// </summary>
        private bool DidPromptForPreNotificationPermissionDuringEntryFlow
            => _notificationPermissionManager.DidPromptForPreNotificationPermissionDuringEntryFlow;

        #endregion

        #region Overrides

        public override bool ShowInDemoMode => false;

        #endregion

        #region Constructors

        public EntryFlowNotificationPermissionRule(IStartupManager startupManager, IMvxMessenger mvxMessenger, INotificationPermissionManager notificationPermissionManager, IMvxNavigationService mvxNavigationService)
        {
            _startupManager = startupManager ?? throw new ArgumentNullException(nameof(startupManager));
            _messenger = mvxMessenger ?? throw new ArgumentNullException(nameof(mvxMessenger));
            _notificationPermissionManager = notificationPermissionManager ?? throw new ArgumentNullException(nameof(notificationPermissionManager));
            _mvxNavigationService = mvxNavigationService ?? throw new ArgumentNullException(nameof(mvxNavigationService));
        }

        #endregion

        /// <summary>
        /// The subscription is made before navigation so that a close message published while the
        /// screen is shown is not missed.
        /// </summary>
        public override Task<bool> ExecuteAsync()
        {
            Start();
            ListenForViewModelWillCloseEvent();
            ShowAllowNotificationPermissionViewModel();
            return Wait();
        }

        /// <summary>
        /// The cheap local checks run first: a rule already executing, or an earlier prompt,
        /// returns false without asking the LaunchEntryFlowRule or the permission manager.
        /// </summary>
        public async override Task<bool> IsMatchAsync()
        {
            if (IsExecuting)
                return false;

            if (DidPromptForPreNotificationPermissionDuringEntryFlow)
                return false;

            // Matches only when the entry flow rule itself would match, which ties this prompt to
            // the entry flow launch.
            if (!await IsAboutToLaunchEntryFlowAsync())
                return false;

            if (await IsNotificationPermissionDecidedAsync())
                return false;

            return true;
        }

        private async Task<bool> IsAboutToLaunchEntryFlowAsync()
            => await _startupManager.GetRule<LaunchEntryFlowRule>().IsMatchAsync();

        private async Task<bool> IsNotificationPermissionDecidedAsync()
            => await _notificationPermissionManager.PermissionIsDecided();

        private void ListenForViewModelWillCloseEvent()
        {
            // A strong reference keeps the handler alive for the messenger until it is explicitly
            // unsubscribed in the close handler.
            _subscriptionToken = _messenger.Subscribe<AllowNotificationPermissionViewModelWillCloseEvent>(OnAllowNotificationPermissionViewModelWillCloseEvent, MvxReference.Strong);
        }

        private void StopListeningForViewModelWillCloseEvent()
        {
            _messenger.Unsubscribe<AllowNotificationPermissionViewModelWillCloseEvent>(_subscriptionToken);
        }

        /// <summary>
        /// Reacts to the will-close message rather than the did-close one, so the rule completes as
        /// soon as the screen starts closing, before the optional delay and navigation close.
        /// </summary>
        private void OnAllowNotificationPermissionViewModelWillCloseEvent(AllowNotificationPermissionViewModelWillCloseEvent obj)
        {
            StopListeningForViewModelWillCloseEvent();
            PreventThisRuleFromRunningEverAgain();
            Complete();
        }

        /// <summary>
        /// Setting this flag makes IsMatchAsync return false on every later check.
        /// </summary>
        private void PreventThisRuleFromRunningEverAgain()
        {
            _notificationPermissionManager.DidPromptForPreNotificationPermissionDuringEntryFlow = true;
        }

        private void ShowAllowNotificationPermissionViewModel()
            => _mvxNavigationService.Navigate<AllowNotificationPermissionViewModel>();
    }
}

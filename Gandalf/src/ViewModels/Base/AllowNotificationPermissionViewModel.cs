/*
 * A notification permission prompt with localized labels and a toggle and a skip command. Toggling
 * requests authorization and then closes; skipping only closes. CloseMeAsync publishes a
 * will-close message, optionally waits one second, hides the view, closes it through navigation
 * and publishes a did-close message. If the view appears again after a close attempt,
 * ViewAppearing closes it at once.
 */
using Gandalf.Cross.Events;
using Gandalf.Managers.NotificationPermission;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using System;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.Base
{
    public class AllowNotificationPermissionViewModel : BasePermissionViewModel
    {
        #region Private
        protected readonly IMvxMessenger _messenger;
        protected readonly IMvxNavigationService _navigationService;
        private readonly INotificationPermissionManager _notificationPermissionManager;

        /// <summary>
        /// Set during CloseMeAsync; it marks that a close was started, so a later ViewAppearing
        /// repeats the close.
        /// </summary>
        private bool _autoClose;
        #endregion

        #region Events
        public event EventHandler<bool> OnCompletion;
        #endregion

        #region Overrides

        public override string BackgroundImagePath { get; }

        public override Common.LabelViewModel NotificationTitle { get; }

        public override Common.LabelViewModel NotificationMessage { get; }

        public override Common.LabelViewModel ToggleText { get; }

        public override Common.LabelViewModel SkipText { get; }

        public override MvxAsyncCommand SkipCommand { get; }

        public override MvxAsyncCommand<bool> ToggleCommand { get; }

        /// <summary>
        /// Defaults to true in this constructor and adds a 1000 ms pause between the will-close
        /// message and the navigation close.
        /// </summary>
        public virtual bool CloseWithDelay { get; set; }

        #endregion

        #region Constructors

        public AllowNotificationPermissionViewModel(IMvxMessenger messenger, INotificationPermissionManager notificationPermissionManager, IMvxNavigationService navigationService)
        {
            _messenger = messenger;
            _notificationPermissionManager = notificationPermissionManager;
            _navigationService = navigationService;

            BackgroundImagePath = "res:notification_permission";
            NotificationTitle = new Common.LabelViewModel { Text = new Classes.StringsIds("NudgingNotificationTitle"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionTitle };
            NotificationMessage = new Common.LabelViewModel { Text = new Classes.StringsIds("NudgingNotificationBodyText"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionMessage };
            ToggleText = new Common.LabelViewModel { Text = new Classes.StringsIds("NudgingNotificationToggleText"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionToggleText };
            SkipText = new Common.LabelViewModel { Text = new Classes.StringsIds("NudgingNotificationSkip"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionSkipText };
            ToggleCommand = new MvxAsyncCommand<bool>(DoToggleCommand);
            SkipCommand = new MvxAsyncCommand(DoSkipCommand);

            CloseWithDelay = true;
        }

        #endregion

        /// <summary>
        /// The toggle value is ignored: any toggle, on or off, triggers the authorization request
        /// and then closes.
        /// </summary>
        private async Task DoToggleCommand(bool toggleStatus)
        {
            await _notificationPermissionManager.RequestAuthentication();
            await CloseMeAsync();
        }

        private async Task DoSkipCommand()
        {
            await CloseMeAsync();
        }

        /// <summary>
        /// Order matters. The will-close message goes out first, so listeners such as the startup
        /// rule react before the delay and navigation, and did-close follows only after the close
        /// is awaited.
        /// </summary>
        internal async Task CloseMeAsync()
        {
            _messenger.Publish(new AllowNotificationPermissionViewModelWillCloseEvent(this));

            if (CloseWithDelay)
                await Task.Delay(1000);

            // Alpha is set to 0 before the navigation close, so the view is invisible while it
            // closes.
            MakeViewModelTransparent();
            EnableAutoClose();

            await _navigationService.Close(this);

            _messenger.Publish(new AllowNotificationPermissionViewModelDidCloseEvent(this));
        }

        private void MakeViewModelTransparent()
        {
            Alpha = 0f;
        }

        private void EnableAutoClose()
        {
            _autoClose = true;
        }

        /// <summary>
        /// async void, because it overrides a void lifecycle method; exceptions from CloseMeAsync
        /// are not returned to the caller.
        /// </summary>
        public async override void ViewAppearing()
        {
            base.ViewAppearing();

            if (_autoClose)
            {
                // On a re-close the delay is turned off, so the view is dismissed immediately, and
                // a new will-close message is published again.
                CloseWithDelay = false;
                await CloseMeAsync();
            }
        }
    }
}

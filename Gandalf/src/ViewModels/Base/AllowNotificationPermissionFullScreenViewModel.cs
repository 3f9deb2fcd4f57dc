/*
 * A full-screen variant of the notification permission screen. It hides the header and skip
 * option, shows a close button, and closes without the one-second delay. Its skip command closes
 * directly through CloseMeAsync.
 */
using Gandalf.Managers.NotificationPermission;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Gandalf.ViewModels.Base
{
    public class AllowNotificationPermissionFullScreenViewModel : AllowNotificationPermissionViewModel
    {
        /// <summary>
        /// The getter builds a new command on each access, and that command only closes; it does
        /// not request authorization.
        /// </summary>
        public override MvxAsyncCommand SkipCommand => new MvxAsyncCommand(CloseMeAsync);

        public AllowNotificationPermissionFullScreenViewModel(IMvxMessenger messenger, INotificationPermissionManager notificationPermissionManager, IMvxNavigationService navigationService) : base(messenger, notificationPermissionManager, navigationService)
        {
            ShowHeader = false;
            ShowSkip = false;
            ShowCloseButton = true;
            CloseWithDelay = false;
        }
    }
}

/*
 * Shows the last page of the install flow. It hides back navigation and replaces all footer
 * buttons with a single close button. The content is a check icon, a bold title and a message,
 * separated by spacers. The message reads as an installation when the flow's action is Apply and
 * as a restore otherwise. Pressing close may prompt the user to turn on notifications.
 */
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Managers.NotificationPermission;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Platform;

namespace Gandalf.ROS.InstallRfx
{
    [NavigationFlow(true)]
    public class RftSuccessViewModel : RfxPageViewModel
    {
        private PageViewModelAction action;

        public RftSuccessViewModel()
        {
            HidesBackNavigation = true;
			// Buttons added by the base constructor are removed, so close is the only one.
			Footer.ButtonList.Clear();

			var button = CreateCloseButton(StartNavigationDialogAsync);
            Footer.AddButton(button);
        }

        public override void Init(PageViewModelInitArguments args)
        {
            base.Init(args);

            // Only the close handler uses this stored action; the message text uses
            // StateData.Action instead.
            action = args.InstallAction;
        }

        protected async override Task<PageElementViewModel[]> CreateItems()
        {
            StringsIds installationSuccessLabel = new StringsIds("RemoteOptimizationRFXInstallationMessageInstallSuccessful");

            // Any action other than Apply, for example RollBack, switches to the restore message.
            if (StateData.Action != Common.PageViewModelAction.Apply)
            {
                installationSuccessLabel = new StringsIds("RemoteOptimizationRFTRestoreMessageInstallSuccessful");
            }

            // Task.FromResult is already complete, so the await returns immediately.
            return await Task.FromResult(new PageElementViewModel[]
            {
                new DividerPageElementViewModel
                {
					BackgroundColor = SharedThemeManager.LightTheme.Background,
					Height = 150
				},
			    ImagePageElementViewModel.CreateWithImage("con_middle_check_l", SharedThemeManager.LightTheme.Success, ViewContentMode.Center),
				new DividerPageElementViewModel()
                {
					BackgroundColor = SharedThemeManager.LightTheme.Background,
					Height = 10
				},
                MessagePageElementViewModel.CreateDefaultCenteredWithText(new StringsIds("RemoteOptimizationRFXInstallationTitleInstallSuccessful")).Bolded(),
				new DividerPageElementViewModel()
                {
					BackgroundColor = SharedThemeManager.LightTheme.Background,
					Height = 10
				},
			    MessagePageElementViewModel.CreateDefaultCenteredWithText(installationSuccessLabel)
            });
        }

        /// <summary>
        /// Being async void, any exception thrown after an await cannot be caught by the button
        /// that invoked it.
        /// </summary>
        private async void StartNavigationDialogAsync()
        {
            // After RollBack or RollBackDispenser no prompt appears. For other actions, the dialog
            // is shown only when the notification settings check returns false.
            if (action != PageViewModelAction.RollBack && action != PageViewModelAction.RollBackDispenser)
            {
                var notif = Mvx.GetSingleton<INotificationPermissionManager>();
                if (!await notif.CheckNotificationSettingsStatus())
                {
                    await notif.ShowTurnOnNotificationsDialog();
                }
            }
        }
    }
}

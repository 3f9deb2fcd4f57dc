/*
 * A permission screen with the same background image path, labels and font styles as the
 * notification permission prompt, but whose toggle and skip commands do nothing. Setting
 * ToggleStatus still starts ToggleCommand through the base class, but that command completes at
 * once with no effect, and the screen never closes or publishes messages. It builds its labels in
 * the constructor and keeps the base defaults for header, skip visibility and opacity.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Base;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using System.Threading.Tasks;

namespace Gandalf.ViewModels.EntryFlow
{
    public class ExamplePermissionViewModel : BasePermissionViewModel
    {
        #region Overrides

        public override string BackgroundImagePath { get; }

        public override LabelViewModel NotificationTitle { get; }

        public override LabelViewModel NotificationMessage { get; }

        public override LabelViewModel ToggleText { get; }

        public override LabelViewModel SkipText { get; }

        public override MvxAsyncCommand SkipCommand { get; }

        public override MvxAsyncCommand<bool> ToggleCommand { get; }

        #endregion

        #region Constructors

        public ExamplePermissionViewModel()
        {
            BackgroundImagePath = "res:notification_permission";
            NotificationTitle = new LabelViewModel { Text = new StringsIds("NudgingNotificationTitle"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionTitle };
            NotificationMessage = new LabelViewModel { Text = new StringsIds("NudgingNotificationBodyText"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionMessage };
            ToggleText = new LabelViewModel { Text = new StringsIds("NudgingNotificationToggleText"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionToggleText };
            SkipText = new LabelViewModel { Text = new StringsIds("NudgingNotificationSkip"), FontStyle = SharedThemeManager.Theme.FontStyles.NudgeNotificationPermissionSkipText };
            ToggleCommand = new MvxAsyncCommand<bool>(DoToggleCommand);
            SkipCommand = new MvxAsyncCommand(DoSkipCommand);
        }

        #endregion

        /// <summary>
        /// Returns an already completed task; the toggle value passed in is ignored.
        /// </summary>
        private Task DoToggleCommand(bool toggleStatus)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns an already completed task with no navigation or messaging.
        /// </summary>
        private Task DoSkipCommand()
        {
            return Task.CompletedTask;
        }
    }
}

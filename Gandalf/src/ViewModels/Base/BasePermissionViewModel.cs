/*
 * Base for permission prompt screens. Subclasses supply the labels, background image path and
 * commands, while this class holds the display switches, a toggle state and an opacity value.
 * Setting ToggleStatus to a new value starts the toggle command with that value, so a bound toggle
 * control drives the subclass's behavior.
 */
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using Resources;

namespace Gandalf.ViewModels.Base
{
    public abstract class BasePermissionViewModel : BaseViewModel
    {
        #region Overrides

        public abstract Common.LabelViewModel NotificationTitle { get; }
        public abstract Common.LabelViewModel NotificationMessage { get; }
        public abstract Common.LabelViewModel ToggleText { get; }
        public abstract Common.LabelViewModel SkipText { get; }
        public abstract string BackgroundImagePath { get; }
        public abstract MvxAsyncCommand SkipCommand { get; }
        public abstract MvxAsyncCommand<bool> ToggleCommand { get; }
        public virtual bool ShowSkip { get; set; } = true;
        public virtual bool ShowCloseButton { get; set; }
        public virtual bool ShowHeader { get; set; } = true;
        public virtual string NavigationBarTitle => Strings.NavigationBarTitleNotification;

        private bool _toggleStatus;

        public bool ToggleStatus
        {
            get { return _toggleStatus; }
            set
            {
                // SetProperty returns true only when the value changes, so setting the same value
                // twice starts the command only once. The ExecuteAsync task is not awaited here.
                if (SetProperty(ref _toggleStatus, value))
                {
                    ToggleCommand?.ExecuteAsync(_toggleStatus);
                }
            }
        }

        private float _alpha;
        public float Alpha
        {
            get { return _alpha; }
            set
            {
                SetProperty(ref _alpha, value);
            }
        }

        public BasePermissionViewModel()
        {
            // Starts fully opaque; subclasses set Alpha to 0 to hide the view.
            _alpha = 1;
        }

        #endregion
    }
}

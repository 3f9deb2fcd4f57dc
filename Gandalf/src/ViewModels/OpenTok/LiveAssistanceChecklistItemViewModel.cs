/*
 * One row of the live-assistance checklist, with top and bottom labels, an icon, a status
 * checkmark and a button. StatusOK drives the checkmark's icon and color, and StatusOK together
 * with Clickable decides ShowBorder, so both setters raise ShowBorder's change notification
 * themselves.
 */
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using Common.Logging;

namespace Gandalf.ViewModels.OpenTok
{
    public class LiveAssistanceChecklistItemViewModel : MvxViewModel
    {
        private static readonly ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<LiveAssistanceChecklistViewModel>();

        public MvxCommand DialogLaunchCommand { get; set; }

        private LabelViewModel topLabel;
        private LabelViewModel bottomLabel;
        private IconViewModel icon;
        private IconViewModel checkmarkIcon;
        private ButtonViewModel _checkListItemButton;
        private bool clickable;
        private bool statusOK;

        public LabelViewModel TopLabel
        {
            get { return topLabel; }
            set { SetProperty(ref topLabel, value); }
        }
        public LabelViewModel BottomLabel
        {
            get { return bottomLabel; }
            set { SetProperty(ref bottomLabel, value); }
        }
        public IconViewModel Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }
        public bool StatusOK
        {
            get { return statusOK; }
            set
            {
                // Mutates the existing CheckmarkIcon in place before storing the value, then
                // raises CheckmarkIcon explicitly so bindings pick up the changed icon;
                // CheckmarkIcon must not be null here.
                CheckmarkIcon.IconName = value ? "icon_dot_check_selected_s" : "icon_dot_denei_selected_m";
                CheckmarkIcon.NormalColor = value ? SharedThemeManager.LightTheme.Success : SharedThemeManager.LightTheme.Alert;

                SetProperty(ref statusOK, value);
                RaisePropertyChanged(() => CheckmarkIcon);
                RaisePropertyChanged(() => ShowBorder);
            }
        }

        /// <summary>
        /// Computed with no backing field: true only for a clickable row that is not OK. Example:
        /// Clickable true and StatusOK false give true, while StatusOK true hides the border
        /// regardless. Each read writes a debug log line.
        /// </summary>
        public bool ShowBorder
        {
            get
            {
                logger.Debug("ShowBorder is: {0}", !StatusOK && Clickable);
                return (!StatusOK && Clickable);
            }
        }

        public bool Clickable
        {
            get { return clickable; }
            set
            {
                SetProperty(ref clickable, value);
                RaisePropertyChanged(() => ShowBorder);
            }
        }
        public IconViewModel CheckmarkIcon
        {
            get { return checkmarkIcon; }
            set { SetProperty(ref checkmarkIcon, value); }
        }

        public ButtonViewModel CheckListItemButton
        {
            get { return _checkListItemButton; }
            set { SetProperty(ref _checkListItemButton, value); }
        }

        public LiveAssistanceChecklistItemViewModel()
        {
            // Created here because StatusOK's setter dereferences it; until StatusOK is first
            // assigned, the icon shows the OK check even though statusOK is false.
            CheckmarkIcon = new IconViewModel { IconName = "icon_dot_check_selected_s", NormalColor = SharedThemeManager.LightTheme.Success };
            CheckListItemButton = new ButtonViewModel() { UITestID = UITestIDs.LiveAssistanceCheckListItemButton };
        }
    }
}

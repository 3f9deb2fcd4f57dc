/*
 * Models one side of a device connection display with three parts: a hearing-aid icon for the left
 * or right side, a connection line icon and an animated alert for failures. The line icon is
 * chosen from the status and the animation flag. Changing Status or AnimatingConnectionLines
 * rebuilds the line as a new IconViewModel. ApplyTintColor rebuilds the hearing-aid icon and then
 * the line, so a static line shares the tint. Visible, Error and ErrorVisible are computed, and
 * the Status and HideErrors setters raise their notices.
 */
using Common;
using Gandalf.Classes;
using Gandalf.ConnectionProgress;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.EntryFlow.Elements
{
    public class DeviceConnectionProgressViewModel : MvxViewModel
    {
        private ConnectionSide side;
        private bool animatingConnectionLines;
        private ConnectionStatus status;
        private IconViewModel hearingAidIconModel;
        private IconViewModel connectionLineIconModel;
        private AnimatedAlertViewModel connectionErrorAlertModel;
        private bool hideErrors;

        /// <summary>
        /// The parameterless form defaults to the left side.
        /// </summary>
        public DeviceConnectionProgressViewModel()
            : this(ConnectionSide.Left)
        {
        }

        public DeviceConnectionProgressViewModel(ConnectionSide side)
        {
            Side = side;

            // This matches the field's default, so no change is seen and no rebuild happens.
            AnimatingConnectionLines = false;

            Status = ConnectionStatus.Connecting;

            ConnectionErrorAlertModel = new Common.AnimatedAlertViewModel();

            // Must come before the line icon below, because a static line copies this icon's
            // NormalColor. If the Status setter already built a line, that line fell back to the
            // theme Element color, and the call below replaces it.
            HearingAidIconModel = CreateHearingAidIcon(side);

            SetConnectionLineIconModelFromStatus(Status);
        }

        public ConnectionSide Side
        {
            get { return side; }
            // Only notifies. The hearing-aid icon keeps its side until ApplyTintColor, and the
            // animated line's mirroring updates at the next rebuild.
            set
            {
                if (value != side)
                {
                    side = value;
                    RaisePropertyChanged(() => Side);
                }
            }
        }

        public bool AnimatingConnectionLines
        {
            get { return animatingConnectionLines; }
            set
            {
                // Only the Connecting and ConnectionProgress cases read this flag. Under any other
                // status, toggling it rebuilds the same static line.
                if (value != animatingConnectionLines)
                {
                    animatingConnectionLines = value;
                    RaisePropertyChanged(() => AnimatingConnectionLines);
                    UpdateDynamicContent();
                }
            }
        }

        public bool Visible => status != ConnectionStatus.NotAvailable;

        public bool Error => status == ConnectionStatus.ConnectionFailed;

        /// <summary>
        /// For example, ConnectionFailed with HideErrors false gives true, and NotAvailable gives
        /// false whatever HideErrors is.
        /// </summary>
        public bool ErrorVisible => !HideErrors && Visible && Error;

        public ConnectionStatus Status
        {
            get { return status; }
            set
            {
                if (value != Status)
                {
                    status = value;
                    // The line is rebuilt before the notices go out, so Status handlers already
                    // see the new icon.
                    UpdateDynamicContent();

                    RaisePropertyChanged(() => Status);
                    RaisePropertyChanged(() => Error);
                    RaisePropertyChanged(() => Visible);
                    RaisePropertyChanged(() => ErrorVisible);
                    RaisePropertyChanged(() => ConnectionLineIconModel);
                }
            }
        }

        public IconViewModel HearingAidIconModel
        {
            get { return hearingAidIconModel; }
            set
            {
                if (value != hearingAidIconModel)
                {
                    hearingAidIconModel = value;
                    RaisePropertyChanged(() => HearingAidIconModel);
                }
            }
        }

        public IconViewModel ConnectionLineIconModel
        {
            get { return connectionLineIconModel; }
            set
            {
                if (value != connectionLineIconModel)
                {
                    connectionLineIconModel = value;
                    RaisePropertyChanged(() => ConnectionLineIconModel);
                }
            }
        }

        public AnimatedAlertViewModel ConnectionErrorAlertModel
        {
            get { return connectionErrorAlertModel; }
            set
            {
                if (value != connectionErrorAlertModel)
                {
                    connectionErrorAlertModel = value;
                    RaisePropertyChanged(() => ConnectionErrorAlertModel);
                }
            }
        }

        public bool HideErrors
        {
            get => hideErrors;
            set
            {
                // Raised even when the value did not change.
                this.SetProperty(ref hideErrors, value);
                RaisePropertyChanged(() => ErrorVisible);
            }
        }

        /// <summary>
        /// Rebuilding the line after the icon lets a static line take the new tint, while an
        /// animated line keeps its fixed color.
        /// </summary>
        public void ApplyTintColor(GNColor tintColor)
        {
            HearingAidIconModel = CreateHearingAidIcon(Side, tintColor);
            SetConnectionLineIconModelFromStatus(Status);
        }

        public void ResetTintColor()
        {
            ApplyTintColor(SharedThemeManager.LightTheme.Element);
        }

        private static IconViewModel CreateHearingAidIcon(ConnectionSide side, GNColor? tintColor = null)
        {
            // Any side other than Left gets the right-hand icon.
            var iconName = side == ConnectionSide.Left ? "con_hearingaid_left_m" : "con_hearingaid_right_m";

            return new IconViewModel
            {
                IconName = iconName,
                NormalColor = tintColor ?? SharedThemeManager.LightTheme.Element
            };
        }

        private void UpdateDynamicContent()
        {
            // Update content based on status
            SetConnectionLineIconModelFromStatus(Status);
        }

        /// <summary>
        /// Case by case: ConnectionSucceeded gives a solid line, and ConnectionFailed and unlisted
        /// statuses give a dotted, still line. Connecting gives a dotted line and
        /// ConnectionProgress a static progress image. Either of these two becomes animated when
        /// AnimatingConnectionLines is true.
        /// </summary>
        private void SetConnectionLineIconModelFromStatus(ConnectionStatus status)
        {
            string ImageName;
            var animated = false;

            switch (status)
            {
                case ConnectionStatus.ConnectionSucceeded:
                    ImageName = "con_line_horizontal";
                    break;

                case ConnectionStatus.ConnectionProgress:
                    ImageName = "progress_small";
                    animated = AnimatingConnectionLines;
                    break;

                case ConnectionStatus.ConnectionFailed:
                    ImageName = "con_line_horizontal_dotted";
                    animated = false;
                    break;

                case ConnectionStatus.Connecting:
                    ImageName = "con_line_horizontal_dotted";
                    animated = AnimatingConnectionLines;
                    break;

                default:
                    ImageName = "con_line_horizontal_dotted";
                    break;
            }

            // The animated form is the same for Connecting and ConnectionProgress: 12 frames from
            // index 1 over 2.0, mirrored on the right side.
            if (animated)
            {
                ImageName = "progress_small";
                ConnectionLineIconModel = new IconViewModel
                {
                    IconName = ImageName,
                    NormalColor = GNColor.FromHex("a0a0a0"),
                    Mirrored = Side == ConnectionSide.Right,
                    Animated = true,
                    AnimationImageBaseIndex = 1,
                    AnimationImageCount = 12,
                    AnimationDuration = 2.0f,
                    AnimationFlyback = true
                };
            }
            else
            {
                // Each call makes a new instance, so the ConnectionLineIconModel setter sees a new
                // reference and raises its notice.
                ConnectionLineIconModel = new IconViewModel
                {
                    IconName = ImageName,
                    NormalColor = HearingAidIconModel?.NormalColor ?? SharedThemeManager.LightTheme.Element,
                    Mirrored = false,
                    Animated = false
                };
            }
        }
    }
}

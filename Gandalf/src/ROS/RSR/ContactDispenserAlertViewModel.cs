namespace Gandalf.ROS.RSR
{
    using Classes;
    using ROS.Common;
    using ViewModels;
    using ViewModels.Common;
    using ViewModels.Common.Pages;

    /// <summary>
    /// Defines an <see cref="ContactDispenserAlertViewModel"/>.
    /// </summary>
    public class ContactDispenserAlertViewModel : PageElementViewModel
    {
        /// <summary>
        /// The hearing-changed variant uses the ear icon and the device-faulty variant uses the aid
        /// icon.
        /// </summary>
        private const string HearingAidProblemIconName = "ros_ear_alert_m";
        private const string DeviceProblemIconName = "ros_aid_alert_m";

        /// <summary>
        /// Each setter raises change notification unconditionally, even when the same value is
        /// assigned again.
        /// </summary>
        private IconViewModel icon;
        private AnimatedAlertViewModel alert;
        private LabelViewModel title;
        private LabelViewModel message;

        /// <summary>
        /// Creates the hearing problem view model.
        /// </summary>
        /// <returns>An instance of <see cref="ContactDispenserAlertViewModel"/>.</returns>
        public static ContactDispenserAlertViewModel CreateHearingProblemViewModel()
        {
            // Each variant gets its own new AnimatedAlertViewModel instance, so animation state is
            // not shared between alerts.
            return new ContactDispenserAlertViewModel
            {
                Alert = new AnimatedAlertViewModel(),
                Icon = RosStylingHelper.CreateTintedIcon(HearingAidProblemIconName),
                Title = RosStylingHelper.CreateHeaderLabel(new StringsIds("ROSNewRSRContactDispenserHeaderHearingChanged")),
                Message = RosStylingHelper.CreateMessageLabel(new StringsIds("ROSNewRSRContactDispenserLabelHearingChanged")),
            };
        }

        /// <summary>
        /// Creates the device problem view model.
        /// </summary>
        /// <returns>An instance of <see cref="ContactDispenserAlertViewModel"/>.</returns>
        public static ContactDispenserAlertViewModel CreateDeviceProblemViewModel()
        {
            return new ContactDispenserAlertViewModel
            {
                Alert = new AnimatedAlertViewModel(),
                Icon = RosStylingHelper.CreateTintedIcon(DeviceProblemIconName),
                Title = RosStylingHelper.CreateHeaderLabel(new StringsIds("ROSNewRSRContactDispenserHeaderMessageDeviceFaulty")),
                Message = RosStylingHelper.CreateMessageLabel(new StringsIds("ROSNewRSRContactDispenserLabelMessageDeviceFaulty")),
            };
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public IconViewModel Icon
        {
            get => this.icon;
            set
            {
                this.icon = value;
                this.RaisePropertyChanged(nameof(this.Icon));
            }
        }

        /// <summary>
        /// Gets or sets the alert.
        /// </summary>
        /// <value>
        /// The alert.
        /// </value>
        public AnimatedAlertViewModel Alert
        {
            get => this.alert;
            set
            {
                this.alert = value;
                this.RaisePropertyChanged(nameof(this.Alert));
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public LabelViewModel Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.RaisePropertyChanged(nameof(this.Title));
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public LabelViewModel Message
        {
            get => this.message;
            set
            {
                this.message = value;
                this.RaisePropertyChanged(nameof(this.Message));
            }
        }
    }
}

/*
 * Keeps a home-screen notice's visibility and kind in persisted user settings and turns them into
 * title, message and dismiss-button view models. HomeNotificationData reads both values once at
 * construction, and on each set it writes the value, flushes it and raises PropertyChanged.
 * HomeNotificationViewModel takes the data object from the Mvx singleton registry, so its
 * instances share one state. It forwards each data change under the same property name and
 * rebuilds its labels through Configure. Tapping the button sets ShowNotification to false, which
 * persists the dismissal.
 */
using System;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Nudging;
using Persistence;
using System.ComponentModel;

namespace Gandalf.ViewModels.Common
{
    public class HomeNotificationData : INotifyPropertyChanged
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HomeNotificationData>();

        /// <summary>
        /// Stored values are tied to these exact key strings, so renaming either key loses values
        /// already stored under the old one.
        /// </summary>
        private const string ShowNotificationSettingsName = "Gandalf.ViewModels.Common.HomeNotificationViewModel.ShowNotification";
        private const string NotificationTypeKey = "Gandalf.ViewModels.Common.HomeNotificationViewModel.NotificationType";

        private bool showNotification;

        /// <summary>
        /// Update is kept when the stored integer is not a defined HomeNotificationType value; for
        /// example, a stored 99 with no matching member leaves Update.
        /// </summary>
        private HomeNotificationType notificationType = HomeNotificationType.Update;

        private IPersistenceManager persistenceManager;

        public HomeNotificationData()
        {
            // The persistence manager is obtained by blocking on Result and is kept for the
            // setters, which write through it.
            persistenceManager = Singleton.Get<IPersistenceManager>().Result;
            showNotification = persistenceManager.GetUserSettingAsBool(ShowNotificationSettingsName);

            int storedType = persistenceManager.GetUserSettingAsInt(NotificationTypeKey);
            if (Enum.IsDefined(typeof(HomeNotificationType), storedType))
            {
                notificationType = (HomeNotificationType)storedType;
            }
        }

        public bool ShowNotification
        {
            get { return showNotification; }
            // The value is stored and flushed on every assignment, even when it is unchanged, and
            // PropertyChanged is raised each time, so HomeNotificationViewModel rebuilds its
            // labels on every set.
            set
            {
                logger.Trace("Setting ShowNotification to {0}", value);
                showNotification = value;
                persistenceManager.SetUserSetting(ShowNotificationSettingsName, value);
                persistenceManager.FlushUserSettings();
                PropertyChanged.Raise(this, "ShowNotification");
            }
        }

        public HomeNotificationType NotificationType
        {
            get { return notificationType; }
            set
            {
                logger.Trace("Setting NotificationType to {0}", value);
                notificationType = value;
                // The enum is stored as its integer value, which the constructor converts back
                // after checking it with Enum.IsDefined.
                persistenceManager.SetUserSetting(NotificationTypeKey, (int)value);
                persistenceManager.FlushUserSettings();
                PropertyChanged.Raise(this, "NotificationType");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    public class HomeNotificationViewModel : MvxViewModel
    {
        private LabelViewModel titleLabel;

        private LabelViewModel messageLabel;

        /// <summary>
        /// Both colors start from the dark theme; this view model has no color style of its own.
        /// </summary>
        private GNColor backgroundColor = SharedThemeManager.DarkTheme.BackgroundDialog2;

        private GNColor buttonBackgroundColor = SharedThemeManager.DarkTheme.BackgroundDialog3;

        private ButtonViewModel buttonModel;

        private HomeNotificationData data;

        public HomeNotificationViewModel()
        {
            buttonModel = CreateDefaultButtonViewModel();
            // GetSingleton returns the shared HomeNotificationData, so a change made through any
            // view model, or directly on the data, reaches all of them through this handler.
            data = Mvx.GetSingleton<HomeNotificationData>();
            data.PropertyChanged += (sender, e) =>
            {
                RaisePropertyChanged(e.PropertyName);
                Configure();
            };
            Configure();
        }

        public LabelViewModel TitleLabel
        {
            get { return titleLabel; }
            set
            {
                SetProperty(ref titleLabel, value);
            }
        }

        public LabelViewModel MessageLabel
        {
            get { return messageLabel; }
            set
            {
                SetProperty(ref messageLabel, value);
            }
        }

        public GNColor BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                SetProperty(ref backgroundColor, value);
            }
        }

        public GNColor ButtonBackgroundColor
        {
            get { return buttonBackgroundColor; }
            set
            {
                SetProperty(ref buttonBackgroundColor, value);
            }
        }

        public ButtonViewModel ButtonModel
        {
            get { return buttonModel; }
            set
            {
                SetProperty(ref buttonModel, value);
            }
        }

        public bool ShowNotification
        {
            get { return data.ShowNotification; }
            set
            {
                data.ShowNotification = value;
            }
        }

        /// <summary>
        /// Configure is called here as well, so the labels match the new type right after the set.
        /// </summary>
        public HomeNotificationType NotificationType
        {
            get { return data.NotificationType; }
            set
            {
                data.NotificationType = value;
                Configure();
            }
        }

        /// <summary>
        /// The command only hides the notification. Because ShowNotification writes through to
        /// persistence, the dismissal is stored and read back by the next HomeNotificationData.
        /// </summary>
        private ButtonViewModel CreateDefaultButtonViewModel()
        {
            return new ButtonViewModel
            {
                Click = new MvxCommand(() =>
                {
                    ShowNotification = false;
                }),
                Label = CreateDefaultButtonLabel()
            };
        }

        private static LabelViewModel CreateDefaultButtonLabel()
        {
            // The label uses the dark theme's centered smart-button font, with its text color set
            // to the dark theme's contrast color.
            FontStyle f = SharedThemeManager.DarkTheme.FontStyles.SmartButtonActiveCenter;
            f.TextColor = SharedThemeManager.DarkTheme.ElementContrast;

            var label = new LabelViewModel
            {
                FontStyle = f,
                Text = new StringsIds("ROSNewRSRNotificationProgramAddedButtonOk")
            };

            return label;
        }

        /// <summary>
        /// Maps the type to a pair of string resource ids: Update gives the ProgramUpdated header
        /// and body, and Rollback gives the ProgramRestored pair. Any other value throws
        /// NotSupportedException, so a new enum member needs a case here. Both labels are replaced,
        /// which raises change notifications for TitleLabel and MessageLabel.
        /// </summary>
        private void Configure()
        {
            string header, body;
            switch (NotificationType)
            {
                case HomeNotificationType.Update:
                    header = "ROSNewRSRNotificationProgramUpdatedHeader";
                    body = "ROSNewRSRNotificationProgramUpdatedBody";
                    break;
                case HomeNotificationType.Rollback:
                    header = "ROSNewRSRNotificationProgramRestoredHeader";
                    body = "ROSNewRSRNotificationProgramRestoredBody";
                    break;
                default:
                    throw new NotSupportedException(string.Format("The notification type {0} is not supported", NotificationType));
            }
            TitleLabel = NudgingDialogViewModelInitArguments.CreateDefaultTitleViewModel(new StringsIds(header));
            MessageLabel = NudgingDialogViewModelInitArguments.CreateDefaultMessageViewModel(new StringsIds(body));
        }
    }
}

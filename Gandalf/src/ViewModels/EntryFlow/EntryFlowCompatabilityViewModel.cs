/*
 * Runs the compatibility step of the entry flow, which tells the user the scanned hearing system
 * cannot be used here and offers a single centered button. On init it picks a status text, an icon
 * name and that button from three cases. A system discarded by the scan overview or reported as
 * not supported gets an open-app or download-app action, depending on the entry-flow settings
 * resolved in the constructor. A system supported but not fit for iOS gets a demo button. Any
 * other status throws.
 */
using System;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using MvvmCross.Platform;
using Plugin.DeviceInfo;
using Model;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowCompatabilityViewModel : EntryFlowViewModel
    {
        private IEntryFlowInterface settings;
        /// <summary>
        /// A new label is built on every read, with the header text upper-cased.
        /// </summary>
        public LabelViewModel TitleLabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("CompatibilityHeader1").ToUpper(),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
                };
            }
        }

        public IconViewModel CompatabilityImage
        {
            get;
            set;
        }

        public EntryFlowCompatabilityViewModel()
        {
            // Only the colour is set here; OnInit sets IconName later and then raises the change
            // for this property.
            CompatabilityImage = new IconViewModel()
            {
                NormalColor = GNColor.Empty
            };

            settings = Mvx.GetSingleton<IEntryFlowInterface>();
        }

        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("GCTitle");
            // This screen reports itself as wizard step 2.
            WizardStatus.CurrentStep = 2;
        }

        protected override void OnInit()
        {
            // Either flag counts as not compatible, so a system discarded during scanning takes
            // this branch even if its descriptor says it is supported.
            if(PairingFlowScanOverviewViewModel.WasDiscardedForP4P5 ||
                ConnectionManager.HearingSystemDescriptor.HearingSystemSupportedStatus == HearingSystemSupportedStatus.NotSupported)
            {
                // The button and its text depend on this check: "open" calls OpenApp, and
                // otherwise "direct me" calls DownloadApp.
                if(settings.CanOpenApp())
                {
                    UpdateStatusText(new StringsIds("GCErrorMsgNotCompatible2"));
                    CompatabilityImage.IconName = "connected_app_l";

                    Buttons.Add(CreateOpenButton(Alignment.Center, new StringsIds("CompatibilityButtonOpen"), null, () =>
                    {
                        settings.OpenApp();
                    })); 
                }
                else
                {
                    // Android gets its own body text, and every other platform gets
                    // GCErrorMsgNotCompatible1.
                    var message = CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android ?
                                    new StringsIds("CompatibilityBody2Android") :
                                    new StringsIds("GCErrorMsgNotCompatible1");

                    UpdateStatusText(message);
                    CompatabilityImage.IconName = "connected_app_l";

                    Buttons.Add(CreateOpenButton(Alignment.Center, new StringsIds("CompatibilityButtonDirectMe"), null, () =>
                    {
                        settings.DownloadApp();
                    }));
                }
            }
            else if(ConnectionManager.HearingSystemDescriptor.HearingSystemSupportedStatus == HearingSystemSupportedStatus.SupportedButNotFitIos)
            {
                UpdateStatusText(new StringsIds("GCErrorMsgNotCompatible3"));
                CompatabilityImage.IconName = "connected_logo_l";
                Buttons.Add(CreateEnableDemoButton(Alignment.Center));
            }
            else
            {
                // Reaching this line means the status is neither NotSupported nor
                // SupportedButNotFitIos and nothing was discarded. The message carries both the
                // supported status and the discover idle status for diagnosis.
                throw new Exception("Not supposed to end here, as there is on Bilbo or 'Not supported' possibilities " + ConnectionManager.HearingSystemDescriptor.HearingSystemSupportedStatus.ToString() + ", " + ConnectionManager.DiscoverIdleStatus.ToString());
            }
            // The icon object is changed in place rather than replaced, so the binding is told
            // explicitly to re-read CompatabilityImage.
            RaisePropertyChanged(() => CompatabilityImage);
        }
    }
}

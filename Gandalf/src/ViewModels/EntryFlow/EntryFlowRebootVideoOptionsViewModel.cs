/*
 * Backs a screen that offers two reboot videos. The constructor fills the labels, colors and video
 * names and builds three commands. HIClick and RHIClick only flip the PlayHI and PlayRHI flags,
 * and the view reacts through change notifications raised by SetProperty. CloseViewCommand closes
 * this view model through MvvmCross.
 */
using Resources;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Model;

namespace Gandalf.ViewModels.EntryFlow
{
    /// <summary>
    /// Lets the user choose between the battery and rechargeable reboot videos; the two play flags
    /// are always set together so only one is true after a click.
    /// </summary>
    public class EntryFlowRebootVideoOptionsViewModel : MvxViewModel
    {
        /// <summary>
        /// Both fields are filled in the constructor; the HIClick and RHIClick setters can replace
        /// them later.
        /// </summary>
        private IMvxCommand _rHIclick;
        private IMvxCommand _hIclick;
        private GNColor _backgroundColor;
        private GNColor _buttonColor;
        private bool _playHI;
        private bool _playRHI;

        /// <summary>
        /// Assigned once in the constructor and never changed.
        /// </summary>
        public IMvxCommand CloseViewCommand { get; private set; }
        /// <summary>
        /// Has no setter or initializer, so it always stays false.
        /// </summary>
        public bool AutoPlayVideo { get; }

        public EntryFlowRebootVideoOptionsViewModel()
        {
            // Video resource names, not paths; the view resolves them.
            RHIVideoSource = "rhi_reboot";
            HIVideoSource = "hi_reboot";

            Header = new LabelViewModel()
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter,
                Text = new StringsIds(UITestIDs.RebootHeader, "Select the way how your hearing aids are powered")
            };

            HIDescriptiveText = new LabelViewModel()
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered,
                Text = new StringsIds(UITestIDs.RebootBatteries, "Small batteries")
            };

            RHIDescriptiveText = new LabelViewModel()
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered,
                Text = new StringsIds(UITestIDs.RebootRechargeable, "Rechargeable batteries")
            }; 

            // Both colors are set through their properties, so they raise change notifications
            // even during construction.
            BackgroundColor = SharedThemeManager.LightTheme.BackgroundDialog;
            ButtonColor = SharedThemeManager.LightTheme.Brand;

            CloseViewCommand = new MvxCommand(() =>
            {
                Close(this);
            });

            _rHIclick = new MvxCommand( () =>
            {
                // Clearing the other flag keeps at most one video playing.
                PlayRHI = true;
                PlayHI = false;
            });
            _hIclick = new MvxCommand(() =>
            {
                // PlayRHI is cleared before PlayHI is set, so no notification ever sees both flags
                // true. RHIClick sets first and clears second, so both are briefly true there.
                PlayRHI = false;
                PlayHI = true;
            });
       
        }
       
        /// <summary>
        /// The setter is public, as PlayRHI's, so the view resets it when the video ends.
        /// </summary>
        public bool PlayHI
        {
            get
            {
                return _playHI;
            }
            set
            {
                // SetProperty skips notification when the value is unchanged. For example,
                // pressing HIClick while PlayHI is already true raises nothing for PlayHI.
                SetProperty(ref _playHI, value);
            }
        }


        public bool PlayRHI
        {
            get
            {
                return _playRHI;
            }
            set
            {
                SetProperty(ref _playRHI, value);
            }
        }

        public LabelViewModel Header { get; private set; }
        public LabelViewModel RHIDescriptiveText { get; private set; }
        public LabelViewModel HIDescriptiveText { get; private set; }

        public GNColor BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            private set
            {
                SetProperty(ref _backgroundColor, value);
            }
        }

        public GNColor ButtonColor
        {
            get
            {
                return _buttonColor;
            }
            set
            {
                SetProperty(ref _buttonColor, value);
            }
        }

        /// <summary>
        /// Plain auto-properties raise no change notification, so a value assigned after binding
        /// does not reach the view.
        /// </summary>
        public string HIVideoSource { get; set; }

        public string  RHIVideoSource { get; set; }

        public IMvxCommand HIClick
        {
            get
            {
                return _hIclick;
            }
            set
            {
                // Unlike the video sources, replacing a command raises a change notification, so
                // bound buttons pick up the new command.
                SetProperty(ref _hIclick, value);
            }
        }

        public IMvxCommand RHIClick
        {
            get
            {
                return _rHIclick;
            }
            set
            {
                SetProperty(ref _rHIclick, value);
            }
        }
    }
}

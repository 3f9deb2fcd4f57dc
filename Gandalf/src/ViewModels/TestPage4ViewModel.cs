/*
 * Backs a second test page. It shows the demo and cloud flags, two stored test switches for cloud
 * feature availability, the push handle from the cloud registration, an ADL send button and
 * editors for two custom brand colours. A colour edit stages the text on the CustomColors object
 * from the brand manager and validates it in UpdateBrandColor. Only a complete six-digit hex value
 * or an empty string is saved through SetColors; otherwise the staged field is restored. Like
 * TestPage3ViewModel, it attaches to the current hearing system; here an instrument state change
 * recomputes InError and raises all properties, and ViewDestroy removes the subscriptions.
 */
using System;
using Gandalf.Managers.CustomBrandManager;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.XPlatform.Common;
using System.Text.RegularExpressions;
using Cloud;
using Model;
using Persistence;
using System.ComponentModel;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using Common;

namespace Gandalf.ViewModels
{
    public class TestPage4ViewModel : MvvmCross.Core.ViewModels.MvxViewModel
    {
        #region Data members
        private IHearingModel hearingModel;
        private IHearingSystem hearingSystem;
        private IPersistenceManager persistenceManager;
        private IHearingInstrument hiLeft;
        private IHearingInstrument hiRight;

        /// <summary>
        /// Used only to load the colours in the constructor and to save them in UpdateBrandColor.
        /// </summary>
        private readonly ICustomBrandManager CustomBrandManager;

        private ICloudManager cloudManager;

        /// <summary>
        /// Holds the colours last loaded or saved. The setters put a new value on it only long
        /// enough for UpdateBrandColor to save it, and restore the old value otherwise.
        /// </summary>
        private CustomColors _customColors;
        private bool adlIsBusy;
        private string adlError;
        /// <summary>
        /// Text shown in the editor; it can hold a partial value such as "FF0" that was never
        /// saved.
        /// </summary>
        private string customBrandColor;
        private string customBrandColorError;
        private string customBrandAlternateColor;
        private string customBrandAlternateColorError;

        private const string DefaultColorErrorMessage = "Only valid hex color is allowed.";
        private bool inError;
        #endregion Data members

        public bool DemoMode
        {
            get { return hearingModel.DemoMode; }
        }
        
        public bool TestCloudIsRosAvailable
        {
            // An unset key reads as true. The setter writes the key before refreshing
            // DemoModeHelper, so the refresh follows the new value; the RFU switch below works the
            // same way.
            get => persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRosAvailable", true);
            set
            {
                persistenceManager.SetUserSetting("testSettings.cloud.isRosAvailable", value);
                DemoModeHelper.Refresh();
            }
        }

        public bool TestCloudIsRfuAvailable
        {
            get => persistenceManager.GetUserSettingAsBool("testSettings.cloud.isRfuAvailable", true);
            set
            {
                persistenceManager.SetUserSetting("testSettings.cloud.isRfuAvailable", value);
                DemoModeHelper.Refresh();
            }
        }

        /// <summary>
        /// Null when there is no registration info; otherwise the handle from its DeviceInfo.
        /// </summary>
        public string PNSHandle => cloudManager.CurrentRegistrationInfo?.DeviceInfo.PNSHandle;

        public bool AdlIsBusy
        {
            get { return adlIsBusy; }
            set
            {
                adlIsBusy = value;
                // The ADL command's can-execute test reads this flag, and the command's own
                // RaiseCanExecuteChanged calls make the button check it again.
                RaisePropertyChanged("AdlIsBusy");
            }
        }

        public string AdlError
        {
            get { return adlError; }
            set
            {
                adlError = value;
                RaisePropertyChanged("AdlError");
            }
        }

        /// <summary>
        /// True only when the checker data does not disable the cloud and the app is in demo mode.
        /// </summary>
        public bool CloudEnabled => !Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled && hearingModel.DemoMode;

        public bool InError
        {
            get { return inError; }
            // Set from GetInErrorStatus whenever an instrument reports a state change.
            set { inError = value; RaisePropertyChanged("InError"); }
        }


        #region CustomBranding
        /// <summary>
        /// The colour is stored on _customColors before validation and restored if it is not saved. Lengths up to 6 update the
        /// error text, and the backing field takes the value only when it is valid. Longer input
        /// leaves both the field and the error unchanged.
        /// </summary>
        public string CustomBrandColor
        {
            get
            {
                return customBrandColor;
            }
            set
            {
                // Worked cases: "FF0000" is saved, kept and shown with the error cleared. "FF0" is
                // not saved and the staged value is restored, but the editor shows it without
                // error. "GG" is restored and gets the error text. "" fails the regex, yet its
                // zero length saves an empty colour and clears the error. Seven hex characters are
                // restored, and both the field and the error stay as they were.
                var savedBrand = _customColors.Brand;
                _customColors.Brand = value;
                bool isValidHexColor = UpdateBrandColor(value);
                // Restores whenever the value was not saved, that is, for invalid text or a length
                // other than 6 or 0.
                if (!isValidHexColor || (value.Length != 6 && value.Length != 0))
                {
                    _customColors.Brand = savedBrand;
                }
                if (value.Length <= 6)
                {
                    if (!isValidHexColor)
                    {
                        CustomBrandColorError = DefaultColorErrorMessage;
                    }
                    else
                    {
                        customBrandColor = value;
                        CustomBrandColorError = string.Empty;
                    }
                }
                // Raised even when the backing field kept its old value, so an editor that
                // received too-long input re-reads the previous text.
                RaisePropertyChanged("CustomBrandColor");
            }
        }

        public string CustomBrandColorError
        {
            get
            {
                return customBrandColorError;
            }
            set
            {
                customBrandColorError = value;
                RaisePropertyChanged("CustomBrandColorError");
            }
        }

        public string CustomBrandAlternateColor
        {
            get
            {
                return customBrandAlternateColor;
            }
            set
            {
                // Mirrors CustomBrandColor for BrandAlternate. SetColors saves the whole object,
                // so saving one colour also writes the other colour's last saved value.
                var savedBrandAlternate = _customColors.BrandAlternate;
                _customColors.BrandAlternate = value;
                bool isValidHexColor = UpdateBrandColor(value);
                if (!isValidHexColor || (value.Length != 6 && value.Length != 0))
                {
                    _customColors.BrandAlternate = savedBrandAlternate;
                }
                if (value.Length <= 6)
                {
                    if (!isValidHexColor)
                    {
                        CustomBrandAlternateColorError = DefaultColorErrorMessage;
                    }
                    else
                    {
                        customBrandAlternateColor = value;
                        CustomBrandAlternateColorError = string.Empty;
                    }
                }
                RaisePropertyChanged("CustomBrandAlternateColor");
            }
        }

        public string CustomBrandAlternateColorError
        {
            get
            {
                return customBrandAlternateColorError;
            }
            set
            {
                customBrandAlternateColorError = value;
                RaisePropertyChanged("CustomBrandAlternateColorError");
            }
        }
        #endregion CustomBranding

        #region Commands
        public ButtonViewModel SendADL { get; private set; }
        #endregion

        #region Init and destroy
        public TestPage4ViewModel(ICustomBrandManager customBrandManager)
        {
            CustomBrandManager = customBrandManager;
            // Singletons are resolved before attaching, because the first attach reads
            // hearingModel and raises all properties.
            cloudManager = Mvx.GetSingleton<ICloudManager>();
            hearingModel = Mvx.GetSingleton<IHearingModel>();
            persistenceManager = Mvx.GetSingleton<IPersistenceManager>();

            hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;

            AttachToHearingSystem(hearingModel.CurrentHearingSystem);

            // The body refers to SendADL, which is assigned only after this lambda is built; the
            // body reads it when the command runs, by which time the constructor has set it.
            var cmd = new MvxCommand(async () => {
                // Busy is set and the old error cleared before the can-execute re-check, so the
                // button stays disabled for the whole send.
                AdlIsBusy = true;
                AdlError = null;

                try
                {
                    var adlManager = Mvx.IocConstruct<ADLManager>();
                    SendADL.Click.RaiseCanExecuteChanged();
                    // throwOnError: true routes failures into the catch, where the exception
                    // message becomes AdlError.
                    await adlManager.SendADLDataAsync(throwOnError: true);
                }
                catch (Exception exception)
                {
                    AdlError = exception.Message;
                }
                finally
                {
                    // The finally block re-enables the button after both success and failure.
                    AdlIsBusy = false;
                    SendADL.Click.RaiseCanExecuteChanged();
                }
            }, () => !AdlIsBusy);

            SendADL = new ButtonViewModel { Click = cmd, Label = new LabelViewModel { FontStyle = SharedThemeManager.DarkTheme.FontStyles.Button1} };
            
            // Both editors start from the colours the brand manager returns, and _customColors
            // stays the object that later saves go through.
            _customColors = CustomBrandManager.GetColors();
            customBrandColor = _customColors.Brand;
            customBrandAlternateColor = _customColors.BrandAlternate;
        }

        /// <summary>
        /// Removes only the instrument handlers of the last attached system; the model handler
        /// added in the constructor stays.
        /// </summary>
        ~TestPage4ViewModel()
        {
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// The hearing model and the instruments outlive the page, so their handlers go with its
        /// view; until then they keep it reachable and the finalizer does not run.
        /// </summary>
        public override void ViewDestroy()
        {
            // Removed first, so a later system change cannot re-attach handlers after teardown.
            hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }

        #endregion Init and destroy
        #region Helpers

        void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            hearingSystem = newHearingSystem;

            hiLeft = hearingSystem.HILeft;
            hiRight = hearingSystem.HIRight;
            
            hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
            hiRight.PropertyChanged += HearingInstrumentPropertyChanged;

            RaiseAllPropertiesChanged();
        }

        void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
        }

        void HearingInstrumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IHearingInstrument hi = sender as IHearingInstrument;

            // Only State changes matter here; program changes do not update this page.
            if (e.PropertyName == PropertyUtility.GetPropertyName<HearingInstrumentState>(() => hi.State))
            {
                InError = GetInErrorStatus();
                RaiseAllPropertiesChanged();
            }
        }

        private bool GetInErrorStatus()
        {
            // True when nothing is paired, or when no paired instrument is connecting or
            // connected. For example, one paired instrument that is disconnected gives true, while
            // one that is connecting gives false.
            return !hearingSystem.AnyPairedHearingInstruments() || (!hearingSystem.AnyConnectingHearingInstruments() && !hearingSystem.AnyConnectedHearingInstruments());
        }

        private bool UpdateBrandColor(string newColor)
        {
            // The + needs at least one character, so an empty string fails the regex and is
            // handled by the length checks.
            bool isValidHexColor = Regex.IsMatch(newColor, @"^[a-fA-F0-9]+$");
            // Saves only a full six-digit hex value or an empty string; "ABC" passes the regex but
            // is not saved.
            if ((newColor.Length == 6 && isValidHexColor) || newColor.Length == 0)
            {
                CustomBrandManager.SetColors(_customColors);
            }

            // Returns false for non-empty non-hex text or anything longer than 6 characters, such
            // as "1234567"; a valid prefix like "ABC" returns true.
            if ((!isValidHexColor && newColor.Length > 0) || newColor.Length > 6)
            {
                return false;
            }

            return true;
        }

        #endregion Helpers
    }
}

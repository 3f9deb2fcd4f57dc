/*
 * Backs a diagnostics page that shows, for the left and right hearing instruments, feature flags,
 * cloud query results, consent, receiver CRC validity, firmware versions and a stored update
 * package check, all as display strings. The constructor subscribes to hearing system and cloud
 * availability changes, attaches to the current system and fills every value once, and ViewDestroy
 * removes those subscriptions. Attaching caches the two instruments in fields that the computed
 * flags, the CRC readers and the cloud query all read, so a system change must detach, attach and
 * then refresh, in that order. Computed properties have no setter, so they refresh on screen only
 * when RaiseAllPropertiesChanged runs.
 */
using Cloud;
using Cloud.Extensions;
using Common;
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using System.Threading.Tasks;

namespace Gandalf.ViewModels
{
    public class TestPage5ViewModel : MvxViewModel
    {
        private readonly Model.IHearingModel _hearingModel;
        private readonly ICloudManager _cloudManager;

        private Model.IHearingSystem _hearingSystem;
        /// <summary>
        /// Set by AttachToHearingSystem; the computed flags, CRC readers and cloud query
        /// dereference these without a null check, so they must be set before any of those run.
        /// </summary>
        private Model.IHearingInstrument hiLeft;
        private Model.IHearingInstrument hiRight;
        private string _leftHiCloudRftValue;
        private string _rightHiCloudRftValue;
        private string _isLAEnabledForPatientHis;
        private string _consentStatus;
        private string _consentOrigin;
        private string _crcLeft;
        private string _crcRight;
        private string _rfuCertValid;
        private string _rfuPackageValid;
        private string _fWVLeft;
        private string _fWVRight;
        /// <summary>
        /// Shows "-" when the instrument has no UUID, otherwise the instrument's flag as text; it
        /// is read fresh on each get.
        /// </summary>
        public string IsLeftHIRftEnabled { get { return string.IsNullOrEmpty(hiLeft.UUID) ? "-" : hiLeft.IsRFTEnabled.ToString(); } }
        public string IsRightHIRftEnabled { get { return string.IsNullOrEmpty(hiRight.UUID) ? "-" : hiRight.IsRFTEnabled.ToString(); } }

        public string IsLeftHIRfuEnabled { get { return string.IsNullOrEmpty(hiLeft.UUID) ? "-" : hiLeft.IsRFUEnabled.ToString(); } }
        public string IsRightHIRfuEnabled { get { return string.IsNullOrEmpty(hiRight.UUID) ? "-" : hiRight.IsRFUEnabled.ToString(); } }
        /// <summary>
        /// Nullable and read on each get, so it changes on screen after the cloud availability
        /// handler raises all properties.
        /// </summary>
        public bool? IsRfuEnabledGlobally { get { return _cloudManager.Register.IsRfuEnabledGlobally; } }

        public string LeftHiCloudRftValue
        {
            get { return _leftHiCloudRftValue; }
            set { SetProperty(ref _leftHiCloudRftValue, value); }
        }

        public string RightHiCloudRftValue
        {
            get { return _rightHiCloudRftValue; }
            set { SetProperty(ref _rightHiCloudRftValue, value); }
        }

        public string IsLAEnabledForPatientHis
        {
            get { return _isLAEnabledForPatientHis; }
            set { SetProperty(ref _isLAEnabledForPatientHis, value); }
        }

        public string ConsentStatus
        {
            get { return _consentStatus; }
            set { SetProperty(ref _consentStatus, value); }
        }

        public string ConsentOrigin
        {
            get { return _consentOrigin; }
            set { SetProperty(ref _consentOrigin, value); }
        }

        public string CRC_Left
        {
            get { return _crcLeft; }
            set { SetProperty(ref _crcLeft, value); }
        }

        public string CRC_Right
        {
            get { return _crcRight; }
            set { SetProperty(ref _crcRight, value); }
        }

        public string RFUCertValid
        {
            get { return _rfuCertValid; }
            set { SetProperty(ref _rfuCertValid, value); }
        }

        public string RFUPackageValid
        {
            get { return _rfuPackageValid; }
            set { SetProperty(ref _rfuPackageValid, value); }
        }

        public string FWVLeft
        {
            get { return _fWVLeft; }
            // A null or empty revision, including the null from a missing instrument, is stored as
            // "-".
            set { SetProperty(ref _fWVLeft, !string.IsNullOrEmpty(value)? value: "-"); }
        }

        public string FWVRight
        {
            get { return _fWVRight; }
            set { SetProperty(ref _fWVRight, !string.IsNullOrEmpty(value) ? value : "-"); }
        }

        public TestPage5ViewModel(Model.IHearingModel hearingModel, ICloudManager cloudManager)
        {
            // Set parameters
            _hearingModel = hearingModel ?? throw new ArgumentNullException("hearingModel");
            _cloudManager = cloudManager ?? throw new ArgumentNullException("cloudManager");

            // Attach to hearing system changed event
            _hearingModel.CurrentHearingSystemChanged += OnHearingSystemChanged;
            _cloudManager.Consent.CloudAvailabilityChanged += CloudAvailabilityChanged;

            // Must come before the reads below, which use the instrument fields it sets.
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);

            // Not awaited: the cloud values fill in later while the synchronous reads below run.
            UpdateCloudValues();

            GetCRCDataLeft();
            GetCRCDataRight();
            // Runs only here, so the stored package is not checked again when the hearing system
            // changes.
            RFUValidation();
            GetFWVersion();
        }

        /// <summary>
        /// The hearing model, the cloud and the instruments outlive the page, so their handlers go
        /// with its view; until then they keep it reachable.
        /// </summary>
        public override void ViewDestroy()
        {
            _hearingModel.CurrentHearingSystemChanged -= OnHearingSystemChanged;
            _cloudManager.Consent.CloudAvailabilityChanged -= CloudAvailabilityChanged;
            // Only the current system needs detaching, because OnHearingSystemChanged already
            // detached each earlier one.
            DetachFromHearingSystem(_hearingSystem);
            base.ViewDestroy();
        }

        private void GetFWVersion()
        {
            // Reads from the model's current system rather than the cached fields; a missing
            // instrument yields null, which the setter turns into "-".
            FWVLeft = _hearingModel?.CurrentHearingSystem.HILeft?.Info.FirmwareRevision;
            FWVRight = _hearingModel?.CurrentHearingSystem.HIRight?.Info.FirmwareRevision;
        }

        private void RFUValidation()
        {
            var json = Mvx.GetSingleton<Persistence.IPersistenceManager>().GetTestFirmwareUpdateData();
            // With no stored package, both fields show the same "No RFU found" text.
            if(json!= null)
            {
                // If deserializing or either check throws, both fields keep their earlier values,
                // which are null on the first run.
                try
                {
                    var firmwareUpdateData = JsonConvert.DeserializeObject<FirmwareUpdatePackageData>(json);
                    RFUCertValid = firmwareUpdateData.IsPackageCertificateValid().ToString();
                    RFUPackageValid = firmwareUpdateData.IsRFUPackageDataValid().ToString();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                RFUCertValid = "No RFU found";
                RFUPackageValid = "No RFU found";
            }

        }

        private void GetCRCDataLeft()
        {
            try
            {
                // An instrument without a UUID shows "-" without parsing; otherwise the
                // receiver-in-ear data is parsed and its CRC flag shown, and any parse failure
                // ends in one of the texts below.
                CRC_Left = string.IsNullOrEmpty(hiLeft.UUID) ? "-" : ReceiverDataParser.Parse(hiLeft.ReceiverInEar).Status.IsCRCValid.ToString();
            }
            catch (NotSupportedException)
            {
                CRC_Left = "Parsed Rie Data not supported";
            }
            catch (CrcVerificationException)
            {
                CRC_Left = "ReceiverDataParser threw CrcVerificationException";
            }
            catch (Exception e)
            {
                // The general handler must stay last; it names the exception type, for example
                // "Parsed Rie Data threw Exception: System.ArgumentNullException".
                CRC_Left = "Parsed Rie Data threw Exception: " + e.GetType()?.ToString();
            }
        }


        private void GetCRCDataRight()
        {
            try
            {
                // Mirrors GetCRCDataLeft for the right instrument, with the same texts in
                // CRC_Right.
                CRC_Right = string.IsNullOrEmpty(hiRight.UUID) ? "-" : ReceiverDataParser.Parse(hiRight.ReceiverInEar).Status.IsCRCValid.ToString();
            }
            catch (NotSupportedException)
            {
                CRC_Right = "Parsed Rie Data not supported";
            }
            catch (CrcVerificationException)
            {
                CRC_Right = "ReceiverDataParser threw CrcVerificationException";
            }
            catch (Exception e)
            {
                CRC_Right = "Parsed Rie Data threw Exception: " + e.GetType()?.ToString();
            }
        }

        /// <summary>
        /// async void because it is an event handler; the await makes RaiseAllPropertiesChanged run
        /// only after the cloud values are set.
        /// </summary>
        private async void CloudAvailabilityChanged(object sender, EventArgs e)
        {
            await UpdateCloudValues();
            RaiseAllPropertiesChanged();
        }

        private void OnHearingSystemChanged(Model.IHearingSystem oldHearingSystem, Model.IHearingSystem newHearingSystem)
        {
            // Detaching first stops the old instruments from calling into this page; attaching
            // then replaces the cached instruments that the refreshes below read.
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);

            // Not awaited, so cloud values may arrive after the CRC and firmware texts; the stored
            // update package is not read again here.
            UpdateCloudValues();
            GetCRCDataLeft();
            GetCRCDataRight();
            GetFWVersion();
        }

        private void AttachToHearingSystem(Model.IHearingSystem newHearingSystem)
        {
            _hearingSystem = newHearingSystem;
            hiLeft = _hearingSystem.HILeft;
            hiRight = _hearingSystem.HIRight;

            // Both sides share one handler, so a change on either refreshes both firmware versions
            // and every property.
            hiLeft.PropertyChanged += HearingInstrumentPropertyChanged;
            hiRight.PropertyChanged += HearingInstrumentPropertyChanged;

            // Makes the computed flags, which now read the new instruments, refresh on screen.
            RaiseAllPropertiesChanged();
        }

        private void DetachFromHearingSystem(Model.IHearingSystem oldHearingSystem)
        {
            // Needs the same system that was passed to AttachToHearingSystem, or the handler stays
            // on the old instruments.
            oldHearingSystem.HILeft.PropertyChanged -= HearingInstrumentPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= HearingInstrumentPropertyChanged;
        }

        private void HearingInstrumentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var hi = sender as Model.IHearingInstrument;

            // Only these property names trigger a refresh; Info is included because the firmware
            // revision is read from it.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => hi.State) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryLevel) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.BatteryChargerState) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsDeviceConnected) ||
                e.PropertyName == nameof(Model.IHearingInstrument.MixInState) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.IsRemoteControlPaired) ||
                e.PropertyName == PropertyUtility.GetPropertyName(() => hi.Info) ||
                e.PropertyName == PropertyUtility.GetPropertyName(()=> hi.IsBTBPaired))
            {
                GetFWVersion();
                RaiseAllPropertiesChanged();
            }
        }

        #region Cloud

       
        private async Task UpdateCloudValues()
        {
            // In demo mode the cloud is not queried and the cloud values keep what they last held,
            // which is null before any query.
            if (DemoModeHelper.IsInDemoMode)
                return;

            // Converted once so the same left and right data go to both the RFT check and the live
            // assistance query.
            var leftHi = hiLeft.ToHIDataModel();
            var rightHi = hiRight.ToHIDataModel();

            // Each side is queried only when its instrument has a UUID; otherwise "-" is shown.
            LeftHiCloudRftValue = string.IsNullOrEmpty(hiLeft.UUID) ? "-" : (await _cloudManager.RFT.CanPerfromROSOnGivenHi(leftHi)).ToString();
            RightHiCloudRftValue = string.IsNullOrEmpty(hiRight.UUID) ? "-" : (await _cloudManager.RFT.CanPerfromROSOnGivenHi(rightHi)).ToString();
            
            // The right instrument's identifiers are passed before the left's in this call.
            IsLAEnabledForPatientHis = await _cloudManager.Rendezvous.GetLiveAssistanceStatusAsString(rightHi?.HIID, rightHi?.BTAddress, leftHi?.HIID, leftHi?.BTAddress);

            var consent = await _cloudManager.Consent.GetPatientConsentStatusAsync();
            // With no consent result, both texts become null.
            ConsentStatus = consent?.Status.ToString();
            ConsentOrigin = consent?.Origin.ToString();
        }

        #endregion

        private async void LaunchConsentFlow()
        {
            // Resolves the consent manager asynchronously, then asks it for the Given state.
            var consentManager = await Singleton.Get<Model.Consent.IConsentManager>();
            await consentManager.RequestConsentAsync(Model.Consent.ConsentState.Given, true);
        }
    }
}

/*
 * Shows whether the remote firmware update packages for the registered hearing instruments carry a
 * valid certificate and valid package data, as four text labels for the left and right ear. Each
 * time the view appears, InitializeData fetches the update status list and pairs each entry with
 * the left or right registered instrument by ID. For each matched entry it downloads the package
 * and writes both checks into the labels for that entry's ear side. Demo mode fills the labels
 * with fixed demo text instead, and an exception replaces them with an error text.
 */
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Platform;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using System;
using System.Threading.Tasks;
using Cloud;
using Cloud.Extensions;
using Common.Logging;
using Model;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ROS.RFU
{
    public class CheckRFUDownloadViewModel : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// The navigation service is injected, but the cloud manager is taken from the MvvmCross
        /// container, so each new instance reassigns the shared static property.
        /// </summary>
        public CheckRFUDownloadViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;

            this.CloseCommand = new MvxAsyncCommand(DoCloseCommand);

            CloudManager = Mvx.GetSingleton<ICloudManager>();
        }

        public IMvxAsyncCommand CloseCommand { get; }
        /// <summary>
        /// Bound to CloseCommand; asks the injected navigation service to close this view model.
        /// </summary>
        private Task DoCloseCommand()
        {
            return _navigationService.Close(this);
        }


        /// <summary>
        /// Static, so all instances share the reference set by the most recent constructor.
        /// </summary>
        protected static ICloudManager CloudManager { get; private set; }

        /// <summary>
        /// Runs the whole check on every appearance, so returning to the view fetches and downloads
        /// again; InitializeData is async void, so this returns before the labels are filled.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            InitializeData();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();


        }

        /// <summary>
        /// Each of the four label properties holds display text; SetProperty raises the change
        /// notification so bound views update.
        /// </summary>
        string _rightRFUCertValid;
        public string Right_RFUCertValid
        {
            get => _rightRFUCertValid;
            set => SetProperty(ref _rightRFUCertValid, value);
        }

        string _rightRFUPackageValid;
        public string Right_RFUPackageValid
        {
            get => _rightRFUPackageValid;
            set => SetProperty(ref _rightRFUPackageValid, value);
        }

        string _leftRFUPackageValid;
        public string Left_RFUPackageValid
        {
            get => _leftRFUPackageValid;
            set => SetProperty(ref _leftRFUPackageValid, value);
        }

        string _leftRFUCertValid;
        public string Left_RFUCertValid
        {
            get => _leftRFUCertValid;
            set => SetProperty(ref _leftRFUCertValid, value);
        }


        /// <summary>
        /// Sets all four labels to fixed text; no package is downloaded on this path.
        /// </summary>
        private void DemoMode()
        {
            this.Left_RFUCertValid = "True (Demo)";
            this.Left_RFUPackageValid = "True (Demo)";

            this.Right_RFUCertValid = "True (Demo)";
            this.Right_RFUPackageValid = "True (Demo)";
            
        }

        private void ExceptioMessage()
        {
            this.Left_RFUCertValid = "Exception thrown, please check logs";
            this.Left_RFUPackageValid = "Exception thrown, please check logs";

            this.Right_RFUCertValid = "Exception thrown, please check logs";
            this.Right_RFUPackageValid = "Exception thrown, please check logs";

        }


        /// <summary>
        /// The status list is awaited before the demo flag is tested, so it is fetched even in demo
        /// mode. Outside demo mode, a null list leaves the labels with their previous values.
        /// </summary>
        private async void InitializeData()
        {
            try
            {
                var isInDemoMode = DemoModeHelper.IsInDemoMode;

                var rfu = await CloudManager.RFU.GetRfuStatusAsync();

                var hiForRfUTuple = GetHIsForRFU();
                var leftModel = hiForRfUTuple.Item1;
                var rightModel = hiForRfUTuple.Item2;

                // Demo mode takes priority: with it on, the fetched list is ignored and DemoMode
                // sets the labels.
                if (!isInDemoMode && rfu != null)
                {
                    foreach (RemoteFirmwareUpdateDataModel firmwareUpdateData in rfu)
                    {
                        // Entries whose instrument is not registered, or whose side was cleared as
                        // PersonalInactive in GetHIsForRFU, find no match and are skipped.
                        var hiIdAsString = firmwareUpdateData.HearingInstrument.ToInfo().HIIDAsString;
                        var match = this.GetMatchingHi(hiIdAsString, leftModel, rightModel);
                        if (match == null) continue;

                        // The label pair is chosen by the ear side stored on the status entry, not
                        // by the side of the matched registration.
                        var downloadedRfu = firmwareUpdateData.HearingInstrument.EarSide;

                        // An ear side other than Left or Right hits no case, so that entry changes
                        // no label.
                        switch (downloadedRfu)
                        {
                            case CyveZo.XPlatform.Common.EarSide.Left:
                                // Only the matched instrument's data model is passed, in the slot
                                // for its side, and the other slot gets null. For example, a left
                                // match sends (null, leftModel.ToHIDataModel()).
                                var lRfuModel = await CloudAgent.DownloadRFUAsync(firmwareUpdateData.RFUID, match.EarSide== Earside.Right ? rightModel.ToHIDataModel() : (HearingInstrumentDataModel)null,
                        match.EarSide== Earside.Left ? leftModel.ToHIDataModel() : (HearingInstrumentDataModel)null);

                                // The downloaded bytes are unpacked into a list of contents, and
                                // only entries of the installation-data type are checked.
                                var lPackage = new RemoteFirmwareUpdatePackage();
                                lPackage.DeSerializeData(lRfuModel.PackageData);

                                foreach (RemoteFirmwareUpdatePackageData rfUpdatePackageData in lPackage.PackageContents)
                                {
                                    if (rfUpdatePackageData.RfuType == CyveZo.XPlatform.CloudCommonData.RemotePackageDataTypeRFU.PackageInstallationData)
                                    {
                                        // The labels get bool.ToString() text, "True" or "False";
                                        // if several installation-data entries exist, the last one
                                        // decides the labels.
                                        var updatePackageData = Serializer.Deserialize<FirmwareUpdatePackageData>(rfUpdatePackageData.PayLoadContent);

                                        Left_RFUCertValid = updatePackageData.IsPackageCertificateValid().ToString();
                                        Left_RFUPackageValid = updatePackageData.IsRFUPackageDataValid().ToString();
                                    }
                                }

                                break;
                            case CyveZo.XPlatform.Common.EarSide.Right:
                                // Same download and check as the left case, but it writes the
                                // right-ear labels.
                                var rRfuModel = await CloudAgent.DownloadRFUAsync(firmwareUpdateData.RFUID, match.EarSide== Earside.Right ? rightModel.ToHIDataModel() : (HearingInstrumentDataModel)null,
                        match.EarSide== Earside.Left ? leftModel.ToHIDataModel() : (HearingInstrumentDataModel)null);

                                var rPackage = new RemoteFirmwareUpdatePackage();
                                rPackage.DeSerializeData(rRfuModel.PackageData);

                                foreach (RemoteFirmwareUpdatePackageData rfUpdatePackageData in rPackage.PackageContents)
                                {
                                    if (rfUpdatePackageData.RfuType == CyveZo.XPlatform.CloudCommonData.RemotePackageDataTypeRFU.PackageInstallationData)
                                    {
                                        var updatePackageData = Serializer.Deserialize<FirmwareUpdatePackageData>(rfUpdatePackageData.PayLoadContent);
                                        Right_RFUCertValid = updatePackageData.IsPackageCertificateValid().ToString();
                                        Right_RFUPackageValid = updatePackageData.IsRFUPackageDataValid().ToString();
                                    }
                                }

                                break;
                        }
                    }
                }
                else if (isInDemoMode)
                {
                    DemoMode();
                }
            }
            catch (Exception e)
            {
                // Any failure replaces all four labels with the exception message.
                logger.Error("Exception in " + this + ": " + e);
                ExceptioMessage();
            }

        }

        /// <summary>
        /// Returns the first instrument whose ID string equals id, checking left before right, so
        /// an ID found on both sides resolves to left. Null instruments are passed over by the
        /// null-conditional access. Example: left null, right with ID "X", id "X" gives right.
        /// </summary>
        private Cloud.HearingInstrumentInfo GetMatchingHi(string id, Cloud.HearingInstrumentInfo left, Cloud.HearingInstrumentInfo right)
        {
            if (left?.HIIDAsString == id)
            {
                return left;
            }
            else if (right?.HIIDAsString == id)
            {
                return right;
            }

            return null;
        }

        /// <summary>
        /// Builds the (left, right) pair from the current registration. A side is null when there
        /// is no registration, when that side is not registered, or when its state is
        /// PersonalInactive.
        /// </summary>
        private Tuple<Cloud.HearingInstrumentInfo, Cloud.HearingInstrumentInfo> GetHIsForRFU()
        {

            Cloud.HearingInstrumentInfo leftModel = null;
            Cloud.HearingInstrumentInfo rightModel = null;

            if (CloudManager.CurrentRegistrationInfo != null)
            {
                leftModel = CloudManager.CurrentRegistrationInfo.HILeft?.ToInfo();
                rightModel = CloudManager.CurrentRegistrationInfo.HIRight?.ToInfo();

                // A missing instrument counts as Unknown here, so only a present instrument in the
                // PersonalInactive state is cleared.
                if ((CloudManager.CurrentRegistrationInfo.HILeft?.State ?? HearingInstrumentState.Unknown) == HearingInstrumentState.PersonalInactive)
                {
                    leftModel = null;
                }

                if ((CloudManager.CurrentRegistrationInfo.HIRight?.State ?? HearingInstrumentState.Unknown) == HearingInstrumentState.PersonalInactive)
                {
                    rightModel = null;
                }
            }

            return new Tuple<Cloud.HearingInstrumentInfo, Cloud.HearingInstrumentInfo>(leftModel, rightModel);
        }

        /// <summary>
        /// Static logger for this type, written to by the catch block of InitializeData.
        /// </summary>
        static readonly ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<CheckRFUDownloadViewModel>();

    }
}

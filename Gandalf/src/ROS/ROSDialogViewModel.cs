/*
 * Dialog view model that offers a fitting rollback and checks whether a rollback is available. The
 * constructor blocks to fetch the cloud manager into a static property shared by all instances. On
 * failure it logs the error and stores null, and CheckIfAnyRfxAvailable then returns false.
 */
using System;
using System.Linq;
using Cloud;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ROS.InstallRfx;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ROS
{
    public class ROSDialogViewModel : MvxViewModel
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ROSDialogViewModel>();
        /// <summary>
        /// Static, so each new instance overwrites the manager seen by every instance.
        /// </summary>
        protected static ICloudManager CloudManager { get; private set; }

        public ROSDialogViewModel()
        {
            try
            {
                var task = Singleton.Get<ICloudManager>();
                // Wait blocks the calling thread; a failing task throws here and is caught below.
                task.Wait();
                CloudManager = task.Result;
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to get CloudManager with exception");
                CloudManager = null;
            }
        }

        public void StartRollback()
        {
            // "Yes" opens RollbackViewModel; "No thanks" has no handler and only closes the
            // dialog.
            var rollBackButtonHandler = new MvxCommand(() => ShowViewModel(typeof(RollbackViewModel), (IMvxBundle)null, (IMvxBundle)null));

            var buttons = new System.Collections.Generic.List<DialogButtonViewModel>
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(StringsIds.Strings.ConsentPopupButtonNoThanks), null, isCloseButton: true),
                DialogViewModelInitArguments.CreateBoldButton(new StringsIds(StringsIds.Strings.FPROfferRollbackAlertButtonLabelYes), rollBackButtonHandler, isCloseButton: true)
            };
            DialogViewModel.ShowDialog(
                new StringsIds(StringsIds.Strings.FPROfferRollbackAlertHeader),
                new StringsIds(StringsIds.Strings.FPROfferRollbackAlertBody),
                buttons,
                uitestid: UITestIDs.DialogBoxHiFittingRollback);
        }

        public bool CheckIfAnyRfxAvailable()
        {
            bool hasRFX = false;

            // Without a cloud manager or registration info, nothing is checked and the result
            // stays false.
            if (CloudManager != null && CloudManager.CurrentRegistrationInfo != null)
            {
                foreach (var hi in CloudManager.CurrentRegistrationInfo?.HearingInstrumentInfos ?? Enumerable.Empty<HearingInstrumentInfo>())
                {
                    RftRollBackInfo info = ROSCacheHelper.RftCache[hi.HIIDAsString];
                    // An instrument qualifies only if its cached record has a last fitted id equal
                    // to the instrument's current one and no package applied yet.
                    if (info != null)
                        if (info.LastFittedId.HasValue)
                            if (info.LastFittedId.Value == hi.LastFittedId && info.AppliedPackage == RftRollBackAppliedPackage.None)
                                hasRFX = true;
                }
            }

            // True if at least one registered instrument qualified.
            return hasRFX;
        }
}
}

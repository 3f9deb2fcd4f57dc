/*
 * Shows the dispenser's answer to one remote support request. Init must run first: it stores the
 * RSR id, instrument id and Bluetooth address used in every cloud call, and the cache used for
 * lookup. CreateItems then takes the cached RSR and gets its details from fixed demo data or from
 * the cloud. It builds the message rows, marks the RSR as seen in the cache and refreshes the
 * badge. It then appends the questionnaire, making the extended fetch only when the first response
 * lacks one. Failures become exception items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Resources;
using Cloud;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS
{
    public class RSRDetailsViewModel : ROSDetailsViewModel
    {
        private string rsrId;
        private string hiId;
        private string btAddress;
        private RsrCache rsrCache;

        // Note
        // ViewModel created from xml 'menu' based view definition doesn't have initializer called.
        // You need to call it manually
        public void Init(string rsrId, string hiId, string btAddress)
        {
            // Demo mode replaces the instrument id and address before the null checks, so a null
            // for either never throws in demo mode; rsrId is still required.
            if (DemoModeHelper.IsInDemoMode)
            {
                btAddress = "234-234234-24-38";
                hiId      = "33465-464356-435646";
            }

            if (btAddress == null)
            {
                throw new ArgumentNullException(nameof(btAddress));
            }

            if (hiId == null)
            {
                throw new ArgumentNullException(nameof(hiId));
            }

            if (rsrId == null)
            {
                throw new ArgumentNullException(nameof(rsrId));
            }

            rsrCache = ROSCacheHelper.RsrCache;

            this.rsrId = rsrId;
            this.hiId = hiId;
            this.btAddress = btAddress;

            WizardStatusViewModel.ShowView = false;
            WizardStatusViewModel.AddBackButton(this);

            // Init empties the footer, so a button that ShowCloseButton added before Init would be
            // lost.
            Footer.ButtonList.Clear();
        }

        /// <summary>
        /// Closed uses the dispenser message or the no-comments label. Temporary uses the dispenser
        /// message or the cached auto-reply. Any other status shows its localized name. A message
        /// made only of whitespace counts as missing.
        /// </summary>
        private string GetMessage(RSRDetailsInfo details, RsrViewModel vm)
        {
            switch (details.Status)
            {
                case RSRStatus.Closed:
                    if (!string.IsNullOrWhiteSpace(details.DispenserMsg))
                    {
                        return details.DispenserMsg;
                    }

                    return Strings.RosRsrClosedNoCommentsLabel;
                case RSRStatus.Temporary:
                    if (!string.IsNullOrWhiteSpace(details.DispenserMsg))
                    {
                        return details.DispenserMsg;
                    }

                    return vm.RsrData.AutoReplyMessage;
                default:
                {
                    return details.Status.ToLocalizedString().Text;
                }
            }
        }

        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            ICloudManager cm = await Singleton.Get<ICloudManager>();

            try
            {
                RsrViewModel item = rsrCache.GetByRsrId(rsrId);

                RSRDetailsInfo details;
                if (DemoModeHelper.IsInDemoMode)
                {
                    details = new RSRDetailsInfo()
                    {
                        Date = item.RsrData.ReceivedDate,
                        DispenserMsg = item.RsrData.Status == RSRStatus.Closed
                            ? Strings.ROSNewRSRResultPageLabelDemoClosedReply
                            : Strings.ROSNewRSRResultPageLabelDemoAutoReply,
                        Status = item.RsrData.Status,
                    };
                }
                else
                {
                    if (!await cm.Register.IsRemoteOptimizationServiceAvailableAsync())
                    {
                        Footer.ButtonList.Clear();
                        return RosStylingHelper.CreateCloudUnavailableElements().ToArray();
                    }

                    // The first fetch passes false. The cloud date is then replaced by the cached
                    // received date, which is the date the page shows.
                    details = await cm.RSR.GetRSRDetailsAsync(rsrId, hiId, btAddress, false);
                    details.Date = item.RsrData.ReceivedDate;
                }

                Title.Text = new StringsIds();

                if (item == null)
                {
                    return CreateExceptionItems(new StringsIds(UITestIDs.Exception, $"No RSR found matching id {rsrId}"));
                }

                ReceivedPageElementViewModel received = new ReceivedPageElementViewModel(
                    null,
                    new StringsIds(UITestIDs.FormattedDateShort, RosStylingHelper.CreateFormattedDateString(details.Date)),
                    SharedThemeManager.LightTheme.Background);

                var result = new List<PageElementViewModel>
                {
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds(nameof(StringsIds.ROSNewRSRHeaderAnswerToYourRequest))),
                    MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                    MessagePageElementViewModel.CreateDefaultWithText(new StringsIds(UITestIDs.DispenserMessage, GetMessage(details, item))),
                    received
                };

                // Clears the new flag, saves the cache and recomputes the badge before the
                // questionnaire fetch, so a failure in that fetch still leaves the RSR marked as
                // seen.
                item.IsNew = false;
                rsrCache.Save();

                ROSCacheHelper.UpdateNotificationsCount();

                if (!DemoModeHelper.IsInDemoMode)
                {
                    // Only a missing questionnaire or question list triggers the extended fetch
                    // with true, and only its questionnaire is kept.
                    if (details.Questionnaire == null || details.Questionnaire.Questions == null)
                    {
                        RSRDetailsInfo extended = await CloudManager.RSR.GetRSRDetailsAsync(rsrId, hiId, btAddress, true);
                        details.Questionnaire = extended.Questionnaire;
                    }
                }

                RosStylingHelper.AddQuestionnaireElements(details.Questionnaire,
                                                          item.RsrData.ReceivedDate,
                                                          result);

                return await Task.FromResult(result.ToArray());
            }
            catch (NoNetworkException ex)
            {
                // A NoNetworkException is passed to CreateExceptionItems; any other failure gets
                // the default exception items.
                return CreateExceptionItems(ex);
            }
            catch (Exception)
            {
                return CreateExceptionItems();
            }
        }

        /// <summary>
        /// Adds a right-aligned cancel button after whatever the footer already holds.
        /// </summary>
        public void ShowCloseButton()
        {
            Footer.ButtonList.Add(CreateCancelButton(Alignment.Right));
        }

    }
}

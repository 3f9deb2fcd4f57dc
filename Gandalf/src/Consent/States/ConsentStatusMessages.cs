/*
 * Extension methods that choose the title and body strings for consent dialogs. One serves a saved
 * answer and depends on which consents the user gave. The other serves failures and depends on the
 * result and on whether this is the first error shown.
 */
using System;
using Gandalf.Classes;
using Model;
using Model.Consent;
using StringsIds = Gandalf.Classes.StringsIds;

namespace Gandalf.Consent.States
{
    public static class ConsentStatusMessages
    {
        public static Tuple<StringsIds, StringsIds> CompletedTitleAndMessage(this ConsentResponse response)
        {
            var titleText = new StringsIds("ConsentPopupTitleThankYou");
            // Placeholder with empty text; the four branches below cover every flag combination,
            // so it is always replaced.
            var messageText = new StringsIds();
            
            // Example: services given but analytics not selects the ConsentYesDataUsageNo body.
            if (response.IsServicesGivenByUser && response.IsAnalyticGivenByUser)
            {
                messageText = new StringsIds("ConsentPopupBodyConsentYesDataUsageYes");
            }
            else if (!response.IsServicesGivenByUser && response.IsAnalyticGivenByUser)
            {
				messageText = new StringsIds("ConsentPopupBodyConsentNoDataUsageYes");
			}
            else if (response.IsServicesGivenByUser && !response.IsAnalyticGivenByUser)
            {
				messageText = new StringsIds("ConsentPopupBodyConsentYesDataUsageNo");
			}
            else if (!response.IsServicesGivenByUser && !response.IsAnalyticGivenByUser)
            {
				messageText = new StringsIds("ConsentPopupBodyConsentNoDataUsageNo");
            }

            return new Tuple<StringsIds, StringsIds>(titleText, messageText);
        }

        /// <summary>
        /// Starts from the general first-error texts, then sets them by result. Only
        /// NoInternetConnection has its own wording; InternalServerError and all other results
        /// share the general texts.
        /// </summary>
        public static Tuple<StringsIds, StringsIds> FailedTitleAndMessage(this ConsentResult result, bool isFirstError)
        {
            var titleText = new StringsIds("ConsentPopupErrorTitle");
            var bodyText = new StringsIds("ConsentPopupErrorTitleGeneral1Body");

            if (isFirstError)
            {
				switch (result)
				{
					case ConsentResult.NoInternetConnection:
						titleText = new StringsIds("ConsentOverviewCaptionErrorMsgNoConnection");
						bodyText = new StringsIds("ConsentOverviewBodyErrorMsgNoConnection");
						break;
					case ConsentResult.InternalServerError:
						titleText = new StringsIds("ConsentPopupErrorTitle");
						bodyText = new StringsIds("ConsentPopupErrorTitleGeneral1Body");
						break;
					default:
						titleText = new StringsIds("ConsentPopupErrorTitle");
						bodyText = new StringsIds("ConsentPopupErrorTitleGeneral1Body");
						break;
				}
			}
			else
			{
                // Later errors use the second set: a different no-connection pair, or the general
                // title with the second general body.
                switch (result)
                {
                    case ConsentResult.NoInternetConnection:
                        titleText = new StringsIds("ConsentPopupErrorTitleNoConnection2");
                        bodyText = new StringsIds("ConsentPopupErrorTitleNoConnection2Body");
                        break;
                    case ConsentResult.InternalServerError:
                        titleText = new StringsIds("ConsentPopupErrorTitle");
                        bodyText = new StringsIds("ConsentPopupErrorTitleGeneral2Body");
                        break;
                    default:
                        titleText = new StringsIds("ConsentPopupErrorTitle");
                        bodyText = new StringsIds("ConsentPopupErrorTitleGeneral2Body");
                        break;
				}
			}

			return new Tuple<StringsIds, StringsIds>(titleText, bodyText);
		}

	}
}

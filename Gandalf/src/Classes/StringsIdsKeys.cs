/*
 * Extends StringsIds with a copy constructor and static shortcuts to string resources. The copy
 * constructor passes null for both key and text when it is given null. Each property passes the
 * name of a Resources.Strings member, through nameof, to the one-argument constructor, so a key
 * removed from the resource class breaks the build instead of a lookup. Every read builds a new
 * StringsIds. The nested Strings class holds further entries, reached as StringsIds.Strings.Name.
 */
namespace Gandalf.Classes
{
    public partial class StringsIds
    {
        /// <summary>
        /// A copy of another entry, key and text alike.
        /// </summary>
        public StringsIds(StringsIds other) : this(other?.UITestID, other?.Text)
        {
        }

        // Entries of Resources.Strings by name, looked up in the current culture on each read.
        public static StringsIds RFTInstallationErrorAbortNotificationBody => new StringsIds(nameof(Resources.Strings.RFTInstallationErrorAbortNotificationBody));
        /// <summary>
        /// Title, confirm and decline texts for the RFX installation-abort notification, each its
        /// own resource key.
        /// </summary>
        public static StringsIds RFXInstallationErrorAbortNotificationConfirmButtonText => new StringsIds(nameof(Resources.Strings.RFXInstallationErrorAbortNotificationConfirmButtonText));
        public static StringsIds RFXInstallationErrorAbortNotificationDeclineButtonText => new StringsIds(nameof(Resources.Strings.RFXInstallationErrorAbortNotificationDeclineButtonText));
        public static StringsIds RFXInstallationErrorAbortNotificationTitle => new StringsIds(nameof(Resources.Strings.RFXInstallationErrorAbortNotificationTitle));
        /// <summary>
        /// ROS exception alert texts: among these entries the NoNetwork and RequestFailed cases
        /// each have a message key and a title key, and RetrieveData has a message only.
        /// </summary>
        public static StringsIds ROSExceptionAlertMessageNoNetwork => new StringsIds(nameof(Resources.Strings.ROSExceptionAlertMessageNoNetwork));
        public static StringsIds ROSExceptionAlertMessageRequestFailed => new StringsIds(nameof(Resources.Strings.ROSExceptionAlertMessageRequestFailed));
        public static StringsIds ROSExceptionAlertMessageRetrieveData => new StringsIds(nameof(Resources.Strings.ROSExceptionAlertMessageRetrieveData));
        public static StringsIds ROSExceptionAlertTitleNoNetwork => new StringsIds(nameof(Resources.Strings.ROSExceptionAlertTitleNoNetwork));
        public static StringsIds ROSExceptionAlertTitleRequestFailed => new StringsIds(nameof(Resources.Strings.ROSExceptionAlertTitleRequestFailed));
        /// <summary>
        /// The numbered entries are keys in their own right, not aliases of the unsuffixed title,
        /// so each can carry different text.
        /// </summary>
        public static StringsIds ROSExceptionAlertTitleRequestFailed2 => new StringsIds(nameof(Resources.Strings.ROSExceptionAlertTitleRequestFailed2));
        public static StringsIds ROSExceptionAlertTitleRequestFailedCaption2 => new StringsIds(nameof(Resources.Strings.ROSExceptionAlertTitleRequestFailedCaption2));
        /// <summary>
        /// Send and retry-send buttons are two keys, so the text to show is chosen by which
        /// property is read.
        /// </summary>
        public static StringsIds ROSNewRSRButtonRetrySendToDispenser => new StringsIds(nameof(Resources.Strings.ROSNewRSRButtonRetrySendToDispenser));
        public static StringsIds ROSNewRSRButtonSendToDispenser => new StringsIds(nameof(Resources.Strings.ROSNewRSRButtonSendToDispenser));
        /// <summary>
        /// Texts of the new request screens: the answer header, the summary titles and the failed
        /// title.
        /// </summary>
        public static StringsIds ROSNewRSRHeaderAnswerToYourRequest => new StringsIds(nameof(Resources.Strings.ROSNewRSRHeaderAnswerToYourRequest));
        public static StringsIds ROSNewRSRSummaryLabelDescriptionTitle => new StringsIds(nameof(Resources.Strings.ROSNewRSRSummaryLabelDescriptionTitle));
        public static StringsIds ROSNewRSRSummaryTitle => new StringsIds(nameof(Resources.Strings.ROSNewRSRSummaryTitle));
        public static StringsIds ROSNewRSRSummaryTitleRequestTitle => new StringsIds(nameof(Resources.Strings.ROSNewRSRSummaryTitleRequestTitle));
        public static StringsIds ROSNewRSRTitleFailed => new StringsIds(nameof(Resources.Strings.ROSNewRSRTitleFailed));
        /// <summary>
        /// Detail, failure and rollback texts for installing new hearing aid settings.
        /// </summary>
        public static StringsIds ROSRftDetailsContinueButton => new StringsIds(nameof(Resources.Strings.ROSRftDetailsContinueButton));
        public static StringsIds ROSRftDetailsTitleNewHearingAidSettings => new StringsIds(nameof(Resources.Strings.ROSRftDetailsTitleNewHearingAidSettings));
        public static StringsIds ROSRftInstallationFailedAndRestoredMessageLabel => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedAndRestoredMessageLabel));
        public static StringsIds ROSRftInstallationFailedTitleLabel => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedTitleLabel));
        public static StringsIds ROSRollbackFailedTitleLabel => new StringsIds(nameof(Resources.Strings.ROSRollbackFailedTitleLabel));
        /// <summary>
        /// Loading, progress, error and retry texts of the RFX installation screens, one key each.
        /// </summary>
        public static StringsIds RemoteOptimizationRFXDetailsLoadingMessage => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXDetailsLoadingMessage));
        public static StringsIds RemoteOptimizationRFXInstallationLabelCloseAfterInstall => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelCloseAfterInstall));
        public static StringsIds RemoteOptimizationRFXInstallationLabelInstallUpdateNextStep => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelInstallUpdateNextStep));
        public static StringsIds RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait));
        public static StringsIds RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling));
        public static StringsIds RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong));
        public static StringsIds RemoteOptimizationRFXInstallationRetryButtonText => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationRetryButtonText));
        public static StringsIds RemoteOptimizationRFXInstallationTitlePrepare => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationTitlePrepare));
        /// <summary>
        /// A template text for custom messages; its name is cased differently from the ROS entries
        /// above, and nameof keeps it exactly as the resource class spells it.
        /// </summary>
        public static StringsIds RosNewRsrCustomMessageTemplateText => new StringsIds(nameof(Resources.Strings.RosNewRsrCustomMessageTemplateText));

        /// <summary>
        /// More entries, grouped under the name of the string table.
        /// </summary>
        public static class Strings
        {
            /// <summary>
            /// Each entry here still builds a top-level StringsIds, so the nesting only groups
            /// names.
            /// </summary>
            public static StringsIds ConsentPopupButtonNoThanks => new StringsIds(nameof(Resources.Strings.ConsentPopupButtonNoThanks));
            /// <summary>
            /// The three texts of the rollback-offer alert: body, yes button and header.
            /// </summary>
            public static StringsIds FPROfferRollbackAlertBody => new StringsIds(nameof(Resources.Strings.FPROfferRollbackAlertBody));
            public static StringsIds FPROfferRollbackAlertButtonLabelYes => new StringsIds(nameof(Resources.Strings.FPROfferRollbackAlertButtonLabelYes));
            public static StringsIds FPROfferRollbackAlertHeader => new StringsIds(nameof(Resources.Strings.FPROfferRollbackAlertHeader));
            public static StringsIds MyCyvezoAssistMenuTitleFirmwareUpdates => new StringsIds(nameof(Resources.Strings.MyCyvezoAssistMenuTitleFirmwareUpdates));
            /// <summary>
            /// Entries ending in Single are separate keys beside their unsuffixed ones, and nothing
            /// here picks between them.
            /// </summary>
            public static StringsIds RFUInstallationErrorAbortNotificationBody => new StringsIds(nameof(Resources.Strings.RFUInstallationErrorAbortNotificationBody));
            public static StringsIds RFUInstallationErrorAbortNotificationBodySingle => new StringsIds(nameof(Resources.Strings.RFUInstallationErrorAbortNotificationBodySingle));
            /// <summary>
            /// Same key as the outer ROSRftInstallationFailedAndRestoredMessageLabel, so both paths
            /// give the same text.
            /// </summary>
            public static StringsIds ROSRftInstallationFailedAndRestoredMessageLabel => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedAndRestoredMessageLabel));
            public static StringsIds ROSRftInstallationFailedAndRestoredMessageLabelSingle => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedAndRestoredMessageLabelSingle));
            /// <summary>
            /// The restart texts come in a try-later form and a plain form, each with its Single
            /// counterpart.
            /// </summary>
            public static StringsIds ROSRftInstallationFailedPleaseRestartHiAndTryLaterBody => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiAndTryLaterBody));
            public static StringsIds ROSRftInstallationFailedPleaseRestartHiAndTryLaterBodySingle => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiAndTryLaterBodySingle));
            public static StringsIds ROSRftInstallationFailedPleaseRestartHiBody => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiBody));
            public static StringsIds ROSRftInstallationFailedPleaseRestartHiBodySingle => new StringsIds(nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiBodySingle));
            /// <summary>
            /// Same key as the outer entry of this name, so it can be read from either place.
            /// </summary>
            public static StringsIds RemoteOptimizationRFXInstallationLabelCloseAfterInstall => new StringsIds(nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelCloseAfterInstall));
        }
    }
}

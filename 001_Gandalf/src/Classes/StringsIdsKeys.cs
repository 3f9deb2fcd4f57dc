namespace Gandalf.Classes
{
    /// <summary>
    /// Names of Resources.Strings entries, for the StringsIds(string) constructor, which looks the
    /// text up by its name; nameof keeps each one tied to an entry that exists.
    /// </summary>
    public partial class StringsIds
    {
        public const string RFTInstallationErrorAbortNotificationBody = nameof(Resources.Strings.RFTInstallationErrorAbortNotificationBody);
        public const string RFXInstallationErrorAbortNotificationConfirmButtonText = nameof(Resources.Strings.RFXInstallationErrorAbortNotificationConfirmButtonText);
        public const string RFXInstallationErrorAbortNotificationDeclineButtonText = nameof(Resources.Strings.RFXInstallationErrorAbortNotificationDeclineButtonText);
        public const string RFXInstallationErrorAbortNotificationTitle = nameof(Resources.Strings.RFXInstallationErrorAbortNotificationTitle);
        public const string ROSExceptionAlertMessageNoNetwork = nameof(Resources.Strings.ROSExceptionAlertMessageNoNetwork);
        public const string ROSExceptionAlertMessageRequestFailed = nameof(Resources.Strings.ROSExceptionAlertMessageRequestFailed);
        public const string ROSExceptionAlertMessageRetrieveData = nameof(Resources.Strings.ROSExceptionAlertMessageRetrieveData);
        public const string ROSExceptionAlertTitleNoNetwork = nameof(Resources.Strings.ROSExceptionAlertTitleNoNetwork);
        public const string ROSExceptionAlertTitleRequestFailed = nameof(Resources.Strings.ROSExceptionAlertTitleRequestFailed);
        public const string ROSExceptionAlertTitleRequestFailed2 = nameof(Resources.Strings.ROSExceptionAlertTitleRequestFailed2);
        public const string ROSExceptionAlertTitleRequestFailedCaption2 = nameof(Resources.Strings.ROSExceptionAlertTitleRequestFailedCaption2);
        public const string ROSNewRSRButtonRetrySendToDispenser = nameof(Resources.Strings.ROSNewRSRButtonRetrySendToDispenser);
        public const string ROSNewRSRButtonSendToDispenser = nameof(Resources.Strings.ROSNewRSRButtonSendToDispenser);
        public const string ROSNewRSRHeaderAnswerToYourRequest = nameof(Resources.Strings.ROSNewRSRHeaderAnswerToYourRequest);
        public const string ROSNewRSRSummaryLabelDescriptionTitle = nameof(Resources.Strings.ROSNewRSRSummaryLabelDescriptionTitle);
        public const string ROSNewRSRSummaryTitle = nameof(Resources.Strings.ROSNewRSRSummaryTitle);
        public const string ROSNewRSRSummaryTitleRequestTitle = nameof(Resources.Strings.ROSNewRSRSummaryTitleRequestTitle);
        public const string ROSNewRSRTitleFailed = nameof(Resources.Strings.ROSNewRSRTitleFailed);
        public const string ROSRftDetailsContinueButton = nameof(Resources.Strings.ROSRftDetailsContinueButton);
        public const string ROSRftDetailsTitleNewHearingAidSettings = nameof(Resources.Strings.ROSRftDetailsTitleNewHearingAidSettings);
        public const string ROSRftInstallationFailedAndRestoredMessageLabel = nameof(Resources.Strings.ROSRftInstallationFailedAndRestoredMessageLabel);
        public const string ROSRftInstallationFailedTitleLabel = nameof(Resources.Strings.ROSRftInstallationFailedTitleLabel);
        public const string ROSRollbackFailedTitleLabel = nameof(Resources.Strings.ROSRollbackFailedTitleLabel);
        public const string RemoteOptimizationRFXDetailsLoadingMessage = nameof(Resources.Strings.RemoteOptimizationRFXDetailsLoadingMessage);
        public const string RemoteOptimizationRFXInstallationLabelCloseAfterInstall = nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelCloseAfterInstall);
        public const string RemoteOptimizationRFXInstallationLabelInstallUpdateNextStep = nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelInstallUpdateNextStep);
        public const string RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait = nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelInstallUpdatePleaseWait);
        public const string RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling = nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelThereWasAProblemInstalling);
        public const string RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong = nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelTitleInstallUpdateWentWrong);
        public const string RemoteOptimizationRFXInstallationRetryButtonText = nameof(Resources.Strings.RemoteOptimizationRFXInstallationRetryButtonText);
        public const string RemoteOptimizationRFXInstallationTitlePrepare = nameof(Resources.Strings.RemoteOptimizationRFXInstallationTitlePrepare);
        public const string RosNewRsrCustomMessageTemplateText = nameof(Resources.Strings.RosNewRsrCustomMessageTemplateText);

        /// <summary>
        /// More entry names, grouped under the name of the string table.
        /// </summary>
        public static class Strings
        {
            public const string ConsentPopupButtonNoThanks = nameof(Resources.Strings.ConsentPopupButtonNoThanks);
            public const string FPROfferRollbackAlertBody = nameof(Resources.Strings.FPROfferRollbackAlertBody);
            public const string FPROfferRollbackAlertButtonLabelYes = nameof(Resources.Strings.FPROfferRollbackAlertButtonLabelYes);
            public const string FPROfferRollbackAlertHeader = nameof(Resources.Strings.FPROfferRollbackAlertHeader);
            public const string MyCyvezoAssistMenuTitleFirmwareUpdates = nameof(Resources.Strings.MyCyvezoAssistMenuTitleFirmwareUpdates);
            public const string RFUInstallationErrorAbortNotificationBody = nameof(Resources.Strings.RFUInstallationErrorAbortNotificationBody);
            public const string RFUInstallationErrorAbortNotificationBodySingle = nameof(Resources.Strings.RFUInstallationErrorAbortNotificationBodySingle);
            public const string ROSRftInstallationFailedAndRestoredMessageLabel = nameof(Resources.Strings.ROSRftInstallationFailedAndRestoredMessageLabel);
            public const string ROSRftInstallationFailedAndRestoredMessageLabelSingle = nameof(Resources.Strings.ROSRftInstallationFailedAndRestoredMessageLabelSingle);
            public const string ROSRftInstallationFailedPleaseRestartHiAndTryLaterBody = nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiAndTryLaterBody);
            public const string ROSRftInstallationFailedPleaseRestartHiAndTryLaterBodySingle = nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiAndTryLaterBodySingle);
            public const string ROSRftInstallationFailedPleaseRestartHiBody = nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiBody);
            public const string ROSRftInstallationFailedPleaseRestartHiBodySingle = nameof(Resources.Strings.ROSRftInstallationFailedPleaseRestartHiBodySingle);
            public const string RemoteOptimizationRFXInstallationLabelCloseAfterInstall = nameof(Resources.Strings.RemoteOptimizationRFXInstallationLabelCloseAfterInstall);
        }
    }
}

namespace Model.Consent
{
    /// <summary>
    /// Unhandled is 0, so an unset result reads as Unhandled.
    /// </summary>
    public enum ConsentResult
    {
        Unhandled,
        CancelledByUser,
        ConsentGivenByUser,
        ConsentDeniedByUser,
        ConsentReGivenByUser,
        ConsentWithdrawnByUser,
        ConsentError,
        ConsentWebError,
        ConsentReGivenByUserNeedRegistration,
        ConsentReGivenAfterExpired,
        ConsentReGivenAfterNewVersion,
        ConsentWaitingForUserInput,
        Aborted,
        AcceptDeliberateMissing,
        AcceptDeliberateWithdrawnNoRegistration,
        AcceptImplicitExisting,
        AcceptImplicitMissing,
        AnotherRequestInProgress,
        Approved,
        Break,
        CloudException,
        CloudWebException,
        ConnectionFailure,
        ConnectionFailureUnknown,
        ConsentRenewedAndRegistered,
        Failed,
        FailedDueToLatestApp,
        FailedDueToUpdatedConsentExtection,
        InternalServerError,
        NoConsent,
        NoInternetConnection,
        NotComplete,
        NotStarted,
        RegisteredConsent,
        RegisteredConsentRenewal,
        RegisteredConsentRenewalDeclined,
        RemoveDeliberateWithdrawnNoRegistration,
        RemoveImplicitExisting,
        RemoveImplicitMissing,
        RequestSkippedWithdrawn,
        Unknown
    }
}

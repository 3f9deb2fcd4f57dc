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
        ConsentWaitingForUserInput
    }
}

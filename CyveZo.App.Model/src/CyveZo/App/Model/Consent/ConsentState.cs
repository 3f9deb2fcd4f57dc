/*
 * Lists consent states as integer values, where some later names are aliases that share an earlier
 * member's value.
 */
namespace Model.Consent
{
    /// <summary>
    /// Unknown to Denied are 0 to 5. Update jumps to 12, so 6 to 11 have no name.
    /// </summary>
    public enum ConsentState
    {
        Unknown,
        Expired,
        NewVersionAvailable,
        Withdrawn,
        NotFound,
        Denied,
        Update = 12,
        ForceNotFound = 13,
        WidthdrawnNoRegistration = 14,
        /// <summary>
        /// Numbering goes on from 14, so Certain is 15 and each next member adds one, ending with
        /// Updated at 32.
        /// </summary>
        Certain,
        Declined,
        DisplayMenu,
        DisplayTerms,
        ExistingAgreement,
        Given,
        NeedRegistration,
        NoConsent,
        None,
        NotAsked,
        OptedOut,
        Renewal,
        Renewed,
        ResetAcceptNotification,
        ResetDisplayMenu,
        Start,
        Uninformed,
        Updated,
        /// <summary>
        /// These aliases hold 14, 4 and 2, so ToString on those values may give either name.
        /// </summary>
        WithdrawnNoRegistration = WidthdrawnNoRegistration,
        MissingConsent = NotFound,
        RenewalNeeded = NewVersionAvailable
    }
}

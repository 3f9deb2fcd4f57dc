/*
 * Lists string keys as constants, each set to a literal equal to its own name, for code that
 * fetches localized text by key. The values are literals rather than nameof, so renaming a
 * constant leaves its key unchanged. Being const, each value is built into the code that uses it,
 * which sees a changed value only after it is rebuilt.
 */
namespace Gandalf.ViewModels.Common
{
    /// <summary>
    /// Keys of Resources.Strings, for StringsIds to look up.
    /// </summary>
    public static class LocalizedStrings_Auto
    {
        /// <summary>
        /// The entries are listed in ordinal alphabetical order of their names; a new key belongs
        /// at its sorted place.
        /// </summary>
        public const string ConsentExpiredRenewalTitleExpired = "ConsentExpiredRenewalTitleExpired";
        public const string ConsentExpiredRenewalTitleRenewal = "ConsentExpiredRenewalTitleRenewal";
        public const string ConsentOverviewCaptionErrorMsgNoCloud = "ConsentOverviewCaptionErrorMsgNoCloud";
        public const string ConsentOverviewDemoText = "ConsentOverviewDemoText";
        public const string ConsentOverviewSectionDeclaration = "ConsentOverviewSectionDeclaration";
        /// <summary>
        /// The trailing digit is part of the key string itself, not an index added at lookup.
        /// </summary>
        public const string ConsentPopupBodyErrorMsgNoConnection1 = "ConsentPopupBodyErrorMsgNoConnection1";
        public const string ConsentPopupBodyErrorMsgServiceDown1 = "ConsentPopupBodyErrorMsgServiceDown1";
        public const string ConsentPopupButtonOK = "ConsentPopupButtonOK";
        public const string ConsentPopupCaptionHeader1 = "ConsentPopupCaptionHeader1";
        public const string ConsentPopupErrorTitleServiceDown1 = "ConsentPopupErrorTitleServiceDown1";
        public const string ConsentPopupTitleExpiredOrRenewalBody = "ConsentPopupTitleExpiredOrRenewalBody";
        /// <summary>
        /// Body and Body2 are two separate keys.
        /// </summary>
        public const string ConsentPopupTitleExpiredOrRenewalBody2 = "ConsentPopupTitleExpiredOrRenewalBody2";
        public const string ConsentPopupToolbarItemEdit = "ConsentPopupToolbarItemEdit";
        public const string LegalinfoHeaderTitle = "LegalinfoHeaderTitle";
        public const string MoreGeneralLegalSubmenuConsentText = "MoreGeneralLegalSubmenuConsentText";
        public const string MoreGeneralLegalSubmenuManufacturerText = "MoreGeneralLegalSubmenuManufacturerText";
        public const string MoreGeneralLegalSubmenuPrivacyPolicyText = "MoreGeneralLegalSubmenuPrivacyPolicyText";
        public const string MoreGeneralLegalSubmenuTermsOfUseText = "MoreGeneralLegalSubmenuTermsOfUseText";
        public const string MyCyvezoAssistMenuTitleCheckingAvailability = "MyCyvezoAssistMenuTitleCheckingAvailability";
    }
}

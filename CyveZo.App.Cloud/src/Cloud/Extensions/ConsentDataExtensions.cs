/*
 * Converts cloud consent records into the app's ConsentInfo and maps consent enums in both
 * directions. ToConsentInfo first reads the comma-separated optional-consent pairs into a
 * dictionary and sets the overall and analytics flags. If a consent package is present, it then
 * parses the XML for the body, footer and checkboxes, marks checkboxes using those pairs, and
 * overwrites the analytics flag as it goes. Any failure inside that conversion is rethrown as an
 * ArgumentException. The two switch methods turn consent types into origins and consent results
 * into cloud statuses, and throw on values they do not list.
 */
namespace Cloud.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Model.Consent;

    using CloudConsentStatus = CyveZo.XPlatform.CloudCommonData.ConsentStatus;

    internal static class ConsentDataExtensions
    {
        /// <summary>
        /// A null model returns null instead of throwing.
        /// </summary>
        public static ConsentInfo ToConsentInfo(this CyveZo.XPlatform.CloudCommonData.Models.ConsentModel model)
        {
            if (model == null)
            {
                return null;
            }

            try
            {
                /* example model data (from retrieved package)
                 * <consent version="1.0.1">
                 * <body><![CDATA[ Consent html ]]></body>
                 * <footer><![CDATA[ Consent footer html ]]></footer>
                 * <checkbox required="True | False" id="the checkbox id" title="Title of the button presented in expandable section">
                    * <header><![CDATA[ Consent header html ]]></header>
                    * <content><![CDATA[ Consent content html ]]></content>
                    * <footer><![CDATA[ Consent footer html ]]></footer>
                 * </checkbox>
                 * <checkbox required="True | False" id="the checkbox id" title="Title of the button presented in expandable section">
                    * <header><![CDATA[ Consent header html ]]></header>
                    * <content><![CDATA[ Consent content html ]]></content>
                    * <footer><![CDATA[ Consent footer html ]]></footer>
                 * </checkbox>
                 * </consent>
                 * Example Checkbox data (from model):
                 * <checkbox required="False" id="product_performance_satisfaction" title="Product and Performance Satisfaction">
                 * <content><p class="MsoNormal">Required Consent Details</p></content>
                 * <footer><p class="MsoNormal">Associated Helper Text </p></footer>
                 * </checkbox>
                 */
                var optionalConsents = new Dictionary<string, bool>();
                // OptionalConsents is expected as "id=value" pairs separated by commas, for
                // example "a=true,b=False".
                if (!string.IsNullOrWhiteSpace(model.OptionalConsents))
                {
                    foreach (var couple in model.OptionalConsents.Split(','))
                    {
                        // A pair without "=" fails on values[1], and the catch below turns that
                        // into the "Consent Xml data was invalid" ArgumentException.
                        var values = couple.Split('=');
                        // Only "true", in any letter case, counts as checked. Anything else is
                        // false. A repeated id keeps its last value.
                        optionalConsents[values[0]] = string.Compare("true", values[1], StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }

                // Both Approved and Downloaded count as consent given.
                var isConsentGiven = model.Status == CloudConsentStatus.Approved ||
                                     model.Status == CloudConsentStatus.Downloaded;

                // The initial IsAnalyticsGiven is the value of the first key the dictionary
                // enumerates, or IsConsentGiven if there are no optional consents. The checkbox
                // loop below can overwrite it.
                var consentInfo = new ConsentInfo
                {
                    ConsentId = model.ConsentID,
                    IsConsentGiven = isConsentGiven,
                    Date = model.AcceptedDate,
                    Origin = model.ConsentType.ToConsentOrigin(),
                    IsNewVersionAvailable = model.IsNewVersionAvailable,
                    IsAnalyticsGiven = optionalConsents.Count > 0 && optionalConsents[optionalConsents.Keys.First()] ||
                                       optionalConsents.Count == 0 && isConsentGiven
                    ,
                    ExpirationDate = model.ExpirationDate,
                    Status = model.Status,
                };

                // With no package, the result has the flags but no HTML and no checkboxes.
                if (model.ConsentPackage == null)
                {
                    return consentInfo;
                }

                // XDocument.Parse throws on malformed XML. That exception is wrapped by the catch
                // below.
                var doc = XDocument.Parse(model.ConsentPackage);
                var rootElement = doc.Element("consent");

                if (rootElement == null)
                {
                    // This exception is also caught below and wrapped, so callers see the generic
                    // "Consent Xml data was invalid" message with this one as the inner exception.
                    throw new ArgumentException("Root element is missing or incorrect");
                }

                consentInfo.BodyHtml = rootElement.Element("body")?.Value;
                consentInfo.FooterHtml = rootElement.Element("footer")?.Value;

                // Descendants finds checkbox elements at any depth under the root, in document
                // order.
                foreach (var element in rootElement.Descendants("checkbox"))
                {
                    var required = element.Attribute("required");
                    // The required attribute is compared to "true" ignoring case. A missing
                    // attribute means the checkbox is not required.
                    var isRequired = required != null && StringComparer.OrdinalIgnoreCase.Compare(required.Value, "true") == 0;
                    var id = element.Attribute("id")?.Value;
                    var card = new ConsentCheckboxInfo
                    {
                        IsRequired = isRequired,
                        Id = id,
                        HeaderHtml = element.Element("header")?.Value,
                        ContentHtml = element.Element("content")?.Value,
                        FooterHtml = element.Element("footer")?.Value,
                        Title = element.Attribute("title")?.Value,
                    };
                    bool isChecked;
                    // A checkbox with no id attribute makes TryGetValue throw on the null key, and
                    // that surfaces as the wrapped ArgumentException.
                    if (optionalConsents.TryGetValue(card.Id, out isChecked))
                    {
                        card.IsChecked = isChecked;
                        // Each checkbox overwrites IsAnalyticsGiven, so the last checkbox in the
                        // document decides. With "a=true,b=false" and checkboxes a then b, the
                        // result is false.
                        consentInfo.IsAnalyticsGiven = isChecked;
                    }
                    else
                    {
                        // A checkbox whose id is not among the optional consents resets the
                        // analytics flag to the overall consent flag.
                        consentInfo.IsAnalyticsGiven = consentInfo.IsConsentGiven;
                    }

                    consentInfo.Checkboxes.Add(card);
                }

                return consentInfo;
            }
            catch (Exception e)
            {
                // Every failure in the try block, including ArgumentException thrown above and
                // ArgumentOutOfRangeException from ToConsentOrigin, reaches the caller as this
                // single exception type.
                throw new ArgumentException("Consent Xml data was invalid", e);
            }
        }

        public static ConsentOrigin ToConsentOrigin(this CyveZo.XPlatform.CloudCommonData.ConsentTypes cloudConsentType)
        {
            // ConsentUpdate and VersionUpdate both map to FromNewVersion. Any type not listed
            // throws.
            switch (cloudConsentType)
            {
                case CyveZo.XPlatform.CloudCommonData.ConsentTypes.ConsentUpdate:
                case CyveZo.XPlatform.CloudCommonData.ConsentTypes.VersionUpdate:
                    return ConsentOrigin.FromNewVersion;
                case CyveZo.XPlatform.CloudCommonData.ConsentTypes.ConsentVersionUpdate:
                    return ConsentOrigin.FromTermsChange;

                case CyveZo.XPlatform.CloudCommonData.ConsentTypes.NewConsent:
                    return ConsentOrigin.FromStartupScreen;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(cloudConsentType),
                        cloudConsentType,
                         $"The value cannot be translated to a valid {nameof(ConsentOrigin)}");
            }
        }

        public static CloudConsentStatus ToConsentStatus(this ConsentResult consentResult)
        {
            // Several app results collapse into one cloud status, so this mapping cannot be
            // reversed exactly.
            switch (consentResult)
            {
                case ConsentResult.Approved:
                case ConsentResult.AcknowledgedPreviously:
                case ConsentResult.AcknowledgedTwicePreviously:
                case ConsentResult.ApprovedWithOptionalConsents:
                    return CloudConsentStatus.Approved;

                // A declined consent is reported to the cloud as Expired, not as Revoked.
                case ConsentResult.Declined:
                    return CloudConsentStatus.Expired;

                case ConsentResult.Revoked:
                    return CloudConsentStatus.Revoked;

                case ConsentResult.AccountDeletionRequested:
                    return CloudConsentStatus.Deleted;

                case ConsentResult.Pending:
                case ConsentResult.TermsUpdated:
                case ConsentResult.AnonymousAccessGranted:
                case ConsentResult.AccessRestored:
                    return CloudConsentStatus.WaitingForApproval;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(consentResult),
                        consentResult,
                        $"The value cannot be translated to a valid {nameof(CloudConsentStatus)}");
            }
        }
    }
}

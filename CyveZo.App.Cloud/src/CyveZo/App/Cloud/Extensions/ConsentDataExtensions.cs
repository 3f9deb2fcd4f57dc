/*
 * Translates cloud consent records into the app's ConsentInfo. ToConsentInfo parses the
 * comma-separated optional consents into a dictionary, derives the given flag from the status,
 * maps the type through ToConsentOrigin, and then, when a consent package is present, parses its
 * XML for body, footer and checkbox entries. ToConsentStatus maps a user's ConsentResult to a
 * ConsentStatus, and ACCEPTED and POSTPONED are exactly the statuses that ToConsentInfo treats as
 * consent given. Any failure while building the info is rethrown as an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.App.Common;
using CyveZo.App.Model;
using CyveZo.App.Model.Consent;
using CyveZo.App.Model.Fitting;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Xml.Linq;

namespace CyveZo.App.Cloud.Extensions
{
    static class ConsentDataExtensions
    {
        const string RootElement = "consent";

        const string BodyElement = "body";
        const string FooterElement = "footer";
        const string CheckboxElement = "checkbox";
        const string RequiredAttribute = "required";
        /// <summary>
        /// Used both for the checkbox required attribute and for the values in OptionalConsents,
        /// compared case-insensitively in both places.
        /// </summary>
        const string RequiredTrueValue = "true";
        const string IdAttribute = "id";

        const string CheckboxHeaderElement = "header";
        const string CheckboxContentElement = "content";
        const string CheckboxFooterElement = "footer";
        const string CheckboxTitleAttribute = "title";
        const string SectionElement = "section";

        public static ConsentInfo ToConsentInfo(this ConsentModel model)
        {
            if (model == null)
            {
                // A null model yields null rather than an exception; the catch below is never
                // reached for this case.
                return null;
            }

            try
            {
                // For example, "analytics=true,marketing=FALSE" gives analytics→true and
                // marketing→false. A repeated key keeps its last value. An entry without '='
                // throws on kv[1], which the catch turns into an ArgumentException.
                var dic = new Dictionary<string, bool>();
                if (!string.IsNullOrWhiteSpace(model.OptionalConsents))
                {
                    foreach (string kv1 in model.OptionalConsents.Split(','))
                    {
                        string[] kv = kv1.Split('=');
                        dic[kv[0]] = string.Compare(RequiredTrueValue, kv[1], StringComparison.OrdinalIgnoreCase) == 0;
                    }
                }

                bool isConsentGiven;

                switch (model.Status)
                {
                    case ConsentStatus.ACCEPTED:
                    case ConsentStatus.POSTPONED:
                        // A postponed consent is reported as given, the same as an accepted one.
                        isConsentGiven = true;
                        break;

                    default:
                        isConsentGiven = false;
                        break;
                }

                var result = new ConsentInfo
                {
                    ConsentId = model.ConsentID,
                    IsConsentGiven = isConsentGiven,
                    Date = model.AcceptedDate,
                    Origin = ToConsentOrigin(model.ConsentType),
                    IsNewVersionAvailable = model.IsNewVersionAvailable,
                    IsAnalyticsGiven = dic.Count > 0 && dic[dic.Keys.First()],
                    ExpirationDate = model.ExpirationDate,
                    Status = model.Status,
                };

                if (model.ConsentPackage == null)
                {
                    // Without a package, the result has no HTML and no checkboxes, and keeps the
                    // analytics flag derived from the dictionary.
                    return result;
                }

                var root = XDocument.Parse(model.ConsentPackage).Element(RootElement);
                if (root == null)
                {
                    // This is thrown inside the try block, so the caller receives it wrapped in
                    // the outer "Consent Xml data was invalid" exception.
                    throw new ArgumentException(@"Root element is missing or incorrect");
                }

                result.BodyHtml = root.Element(BodyElement)?.Value;
                result.FooterHtml = root.Element(FooterElement)?.Value;
                // Descendants finds checkbox elements at any depth, in document order. Each one
                // overwrites IsAnalyticsGiven, so the last checkbox decides the final value. A
                // checkbox with no stored choice resets the flag to IsConsentGiven. A checkbox
                // without an id passes null to TryGetValue, which throws and is wrapped by the
                // catch.
                foreach (XElement element in root.Descendants(CheckboxElement))
                {
                    ConsentCheckboxInfo info = CreateCheckbox(element);
                    if (dic.TryGetValue(info.Id, out bool isChecked))
                    {
                        info.IsChecked = isChecked;
                        result.IsAnalyticsGiven = isChecked;
                    }
                    else
                    {
                        result.IsAnalyticsGiven = result.IsConsentGiven;
                    }

                    result.Checkboxes.Add(info);
                }

                // Sections are added to the same Checkboxes list after all checkboxes. They never
                // get IsChecked set and do not affect IsAnalyticsGiven.
                foreach (XElement element in root.Descendants(SectionElement))
                {
                    result.Checkboxes.Add(CreateCheckbox(element));
                }

                return result;
            }
            catch (Exception ex)
            {
                // This wraps every failure in the block: XML parse errors, malformed
                // optional-consent entries, and the ArgumentOutOfRangeException from
                // ToConsentOrigin. The original exception is kept as the inner exception.
                throw new ArgumentException(@"Consent Xml data was invalid", ex);
            }
        }

        public static ConsentOrigin ToConsentOrigin(this ConsentTypes cloudConsentType)
        {
            switch (cloudConsentType)
            {
                case ConsentTypes.ConsentType_TC1:
                    return ConsentOrigin.MobileAppTermsAndConditions;

                case ConsentTypes.ConsentType_TC2:
                // TC2 and ROS both collapse to the data-collection origin, so the origin alone
                // cannot tell them apart.
                case ConsentTypes.ConsentType_ROS:
                    return ConsentOrigin.MobileAppDataCollection;

                case ConsentTypes.ConsentType_FittingAssistant:
                    return ConsentOrigin.FittingAssistant;

                default:
                    throw new ArgumentOutOfRangeException(nameof(cloudConsentType), cloudConsentType, @"The value cannot be translated to a valid ConsentOrigin");
            }
        }

        /// <summary>
        /// Each accept variant becomes ACCEPTED, and waiting for terms becomes POSTPONED. The
        /// conditional declines caused by Bluetooth, network or missing terms become AVAILABLE,
        /// while an explicit decline becomes DENIED and reaching the postpone limit becomes
        /// REJECTED.
        /// </summary>
        public static ConsentStatus ToConsentStatus(this ConsentResult consentResult)
        {
            switch (consentResult)
            {
                case ConsentResult.ACCEPT:
                case ConsentResult.ACCEPT_WHEN_BLUETOOTH_ON:
                case ConsentResult.ACCEPT_WHEN_NETWORK_AVAILABLE:
                case ConsentResult.ACCEPT_WHEN_BLUETOOTH_AND_NETWORK_ON:
                    return ConsentStatus.ACCEPTED;

                case ConsentResult.ACCEPT_WHEN_TERMS_AND_CONDITIONS_AVAILABLE:
                    return ConsentStatus.POSTPONED;

                case ConsentResult.DECLINE:
                    return ConsentStatus.DENIED;

                case ConsentResult.DECLINE_WHEN_MAXIMUM_POSTPONES_REACHED:
                    return ConsentStatus.REJECTED;

                case ConsentResult.DECLINE_WHEN_BLUETOOTH_OFF:
                case ConsentResult.DECLINE_WHEN_NETWORK_NOT_AVAILABLE:
                case ConsentResult.DECLINE_WHEN_BLUETOOTH_OFF_AND_NETWORK_NOT_AVAILABLE:
                case ConsentResult.DECLINE_WHEN_TERMS_AND_CONDITIONS_NOT_AVAILABLE:
                    return ConsentStatus.AVAILABLE;

                default:
                    throw new ArgumentOutOfRangeException(nameof(consentResult), consentResult, @"The value cannot be translated to a valid ConsentStatus");
            }
        }

        static ConsentCheckboxInfo CreateCheckbox(XElement element)
        {
            XAttribute req = element.Attribute(RequiredAttribute);
            // A missing attribute, or any value other than "true" in any letter case, makes the
            // checkbox optional.
            var isRequired = req != null && (StringComparer.OrdinalIgnoreCase.Compare(req.Value, RequiredTrueValue) == 0);
            var id = element.Attribute(IdAttribute)?.Value;
            return new ConsentCheckboxInfo
            {
                IsRequired = isRequired,
                Id = id,
                HeaderHtml = element.Element(CheckboxHeaderElement)?.Value,
                ContentHtml = element.Element(CheckboxContentElement)?.Value,
                FooterHtml = element.Element(CheckboxFooterElement)?.Value,
                Title = element.Attribute(CheckboxTitleAttribute)?.Value,
            };
        }
    }
}

/*
 * Holds one consent record: its id and origin, whether consent and analytics were given, its date
 * and expiration date, HTML body and footer, its checkboxes, its status and a new-version flag.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;
using CheckboxInfo = CyveZo.App.Model.Consent.ConsentCheckboxInfo;

namespace CyveZo.App.Model.Consent
{
    public class ConsentInfo
    {
        public string ConsentId { get; set; }
        public ConsentOrigin Origin { get; set; }

        public bool IsConsentGiven { get; set; }
        public bool IsAnalyticsGiven { get; set; }

        public DateTimeOffset Date { get; set; }
        public DateTimeOffset ExpirationDate { get; set; }

        public string BodyHtml { get; set; }
        public string FooterHtml { get; set; }

        /// <summary>
        /// Starts as an empty list, and its setter is private, so callers change its contents
        /// rather than replace it.
        /// </summary>
        public List<CheckboxInfo> Checkboxes { get; private set; } = new List<CheckboxInfo>();

        public XPlatform.CloudCommonData.ConsentStatus Status { get; set; }

        public bool IsNewVersionAvailable { get; set; }
    }
}

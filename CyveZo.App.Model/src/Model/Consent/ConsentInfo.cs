/*
 * Holds one consent record: its id, origin, whether consent and analytics were given, dates, HTML
 * body and footer, status, and the checkboxes shown with it.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;

namespace Model.Consent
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
        public ConsentStatus Status { get; set; }
        public bool IsNewVersionAvailable { get; set; }
        /// <summary>
        /// The setter is private and the list starts empty, so from outside it is never null;
        /// callers add items to this list rather than replace it.
        /// </summary>
        public List<ConsentCheckboxInfo> Checkboxes { get; private set; } = new List<ConsentCheckboxInfo>();
    }
}

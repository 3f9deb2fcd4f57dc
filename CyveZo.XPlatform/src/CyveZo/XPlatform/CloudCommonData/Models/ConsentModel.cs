using System;
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// A consent of the patient: its state and, when asked for, the consent document.
    /// </summary>
    public class ConsentModel
    {
        public string ConsentID { get; set; }

        public ConsentStatus Status { get; set; }

        public ConsentTypes ConsentType { get; set; }

        public string OptionalConsents { get; set; }

        public string ConsentPackage { get; set; }

        public bool IsNewVersionAvailable { get; set; }

        public DateTimeOffset AcceptedDate { get; set; }

        public DateTimeOffset ExpirationDate { get; set; }
    }
}

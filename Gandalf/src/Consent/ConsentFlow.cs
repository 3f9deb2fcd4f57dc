/*
 * Navigation state for one consent flow, cached under its ConsentId and CreatedDate.
 */
using System;
using Gandalf.Classes;
using Gandalf.ViewModels.Common.Pages;
using Newtonsoft.Json;
using Model;

namespace Gandalf.Consent
{
    /// <summary>
    /// Opt-in serialization means that, of the members declared here, only ConsentId and
    /// CreatedDate are written to JSON; Consent and IsNew are not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ConsentFlow : PageViewModelNavigationStateBase, ICacheItem
    {
        #region ICacheItem Implementation

        [JsonProperty]
        public string ConsentId { get; set; }

        [JsonProperty]
        public DateTimeOffset CreatedDate { get; set; }

        #endregion
        
        public IConsentContext Consent { get; set; }

        public bool IsNew { get; set; }
    }
}

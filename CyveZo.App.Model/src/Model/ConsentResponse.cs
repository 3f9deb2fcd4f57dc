/*
 * Exposes the outcome of a consent flow by reading step answers from a shared consent context, so
 * each read reflects the context's current state. Required steps drive the services flag; optional
 * steps drive the analytics flag and the optional-consent string. The result and retry flag are
 * plain settable fields.
 */
using Model.Consent;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Model
{
    public class ConsentResponse 
    {
        private readonly IConsentContext _consentContext;

        public ConsentResponse(IConsentContext consentContext)
        {
            _consentContext     = consentContext;
        }

        public string ConsentId 
        {
            get => _consentContext.ConsentInfo.ConsentId;
        }

        public bool IsServicesGivenByUser 
        {
            // All over an empty set is true, so with no required steps the services flag is true.
            get => _consentContext.Iterator
                .ConsentSteps
                .Where(cb => cb.Key.IsRequired)
                .All(cb => cb.Value == ConsentStepState.Accepted);
        }

        public bool IsAnalyticGivenByUser 
        {
            // Likewise true when there are no optional steps; one optional step in any state but
            // Accepted makes it false.
            get => _consentContext.Iterator
                .ConsentSteps
                .Where(cb => !cb.Key.IsRequired)
                .All(cb => cb.Value == ConsentStepState.Accepted);
        }

        public IDictionary<ConsentCheckboxInfo, ConsentStepState> DetailedConsentAnswer 
        {
            get => _consentContext.Iterator.ConsentSteps;
        }

        public ConsentResult ConsentResult 
        {
            get; set;
        }

        public bool HasRetriedErrorOnce 
        {
            get; set;
        }

        // Returns consent IDs with a boolean value identifying if the user agreed
        public string OptionalConsent 
        {
            get => OptionalConsentBuilder();
        }

        /// <summary>
        /// Builds "id=True,id=False" in dictionary order from optional steps only; Accepted yields
        /// True, any other state, not just Declined, yields False, and no optional steps yields an
        /// empty string.
        /// </summary>
        private string OptionalConsentBuilder() 
        {
            var sb = new StringBuilder();
            foreach(var consent in DetailedConsentAnswer) 
            {
                if(!consent.Key.IsRequired) 
                {
                    bool userAgreed = false;
                    
                    if(consent.Value == ConsentStepState.Accepted) 
                    {
                        userAgreed = true;
                    } 
                    else if (consent.Value == ConsentStepState.Declined) 
                    {
                        userAgreed = false;
                    }

                    sb.Append($"{consent.Key.Id}={userAgreed},");
                }
            }
            // Remove trailing comma
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
    }
}

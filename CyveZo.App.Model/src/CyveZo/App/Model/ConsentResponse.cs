/*
 * Exposes a user's consent answers by reading them live from an IConsentContext, so each property
 * re-queries the context's ConsentInfo or iterator steps and reflects the context at the moment of
 * reading. Required steps count as services consent and the others as analytics consent, and the
 * optional ones are also flattened into an "id=bool" text list. ConsentResult is the only value
 * this class stores itself.
 */
namespace CyveZo.App.Model
{
    using CyveZo.App.Model.Consent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class ConsentResponse : IConsentResponse
    {
        private readonly IConsentContext _consentContext;

        public ConsentResponse(IConsentContext consentContext)
        {
            _consentContext = consentContext;
        }

        public string ConsentId => _consentContext.ConsentInfo.ConsentId;

        public ConsentOrigin ConsentOrigin => _consentContext.ConsentInfo.Origin;

        /// <summary>
        /// All() on an empty set is true, so with no required steps this reports consent as given.
        /// </summary>
        public bool IsServicesGivenByUser =>
            _consentContext.Iterator.ConsentSteps
            .Where(cb => cb.Key.IsRequired)
            .All(cb => cb.Value == ConsentStepState.Accepted);

        public bool IsAnalyticGivenByUser =>
            _consentContext.Iterator.ConsentSteps
            .Where(cb => !cb.Key.IsRequired)
            .All(cb => cb.Value == ConsentStepState.Accepted);

        public IDictionary<ConsentCheckboxInfo, ConsentStepState> DetailedConsentAnswer => _consentContext.Iterator.ConsentSteps;

        public ConsentResult ConsentResult { get; set; }

        public string OptionalConsent => OptionalConsentBuilder();

        private string OptionalConsentBuilder()
        {
            var optInValues = new StringBuilder();

            foreach (var consentStep in DetailedConsentAnswer)
            {
                if (!consentStep.Key.IsRequired)
                {
                    // Any state other than Accepted, not only Declined, is written as False; bools
                    // format as "True"/"False", giving text such as "a=True,b=False".
                    var consentAnswer = false;

                    if (consentStep.Value == ConsentStepState.Accepted)
                    {
                        consentAnswer = true;
                    }
                    else if (consentStep.Value == ConsentStepState.Declined)
                    {
                        consentAnswer = false;
                    }

                    optInValues.Append($"{consentStep.Key.Id}={consentAnswer},");
                }
            }

            // Drops the trailing comma; with no optional steps the result stays empty.
            if (optInValues.Length > 0)
            {
                optInValues.Remove(optInValues.Length - 1, 1);
            }

            return optInValues.ToString();
        }
    }
}

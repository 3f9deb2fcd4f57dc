/*
 * Steps through consent checkboxes, each mapped to a step state. It can peek at the next step,
 * advance with a state, set a state or reset.
 */
using System.Collections.Generic;
using Model.Consent;

namespace Model
{
    public interface IStateIterator
    {
        IDictionary<ConsentCheckboxInfo, ConsentStepState> ConsentSteps { get; }
        int TotalSteps { get; }

        ConsentCheckboxInfo PeekNextStep();
        bool MoveNext(ConsentStepState stepState);
        void SetStepState(ConsentStepState stepState);
        void ResetConsentState();
    }
}

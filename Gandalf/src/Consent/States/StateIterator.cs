/*
 * Tracks the answer for each consent checkbox in a dictionary keyed by the checkbox and moves the
 * context's current step through it. MoveNext records the answer for the current step, then
 * selects the first step still unanswered, so answered steps are skipped from then on.
 */
using System.Collections.Generic;
using System.Linq;
using Model;
using Model.Consent;

namespace Gandalf.Consent.States
{
    public class StateIterator : IStateIterator
    {
        private readonly ConsentContext _consentContext;
        private readonly Dictionary<ConsentCheckboxInfo, ConsentStepState> _consentSteps;

        public ConsentCheckboxInfo PeekNextStep()
        {
            // Finds an unanswered step other than the current one; null means the current step is
            // the last unanswered one.
            return _consentSteps.FirstOrDefault(kpv => kpv.Value == ConsentStepState.NotAnswered && kpv.Key.Id != _consentContext.CurrentStep.Id).Key;
        }

        public int TotalSteps
        {
            get
            {
                return _consentContext.ConsentInfo.Checkboxes.Count<ConsentCheckboxInfo>();
            }
        }

        /// <summary>
        /// Returns false when every step is answered, leaving the current step unchanged. Example:
        /// with steps A, B, C and A current, MoveNext(Accepted) marks A and makes B current.
        /// </summary>
        public bool MoveNext(ConsentStepState stepState)
        {
            if (_consentContext.CurrentStep != null)
            {
                SetStepState(stepState);
            }

            var nextStep = _consentSteps.FirstOrDefault(kpv => kpv.Value == ConsentStepState.NotAnswered).Key;
            if (nextStep != null)
            {
                _consentContext.SetCurrentStep(nextStep);
            }

            return nextStep != null;
        }

        public void SetStepState(ConsentStepState stepState)
        {
            _consentSteps[_consentContext.CurrentStep] = stepState;
            _consentContext.CurrentStep.StepState = stepState;
            // The checkbox is checked only for Accepted; Declined and NotAnswered clear it.
            _consentContext.CurrentStep.IsChecked = stepState == ConsentStepState.Accepted;
        }

        public void ResetConsentState()
        {
            // Loops over a copy of the keys so values can be overwritten inside the loop.
            var keys = _consentSteps.Keys.ToList();
            foreach (var key in keys)
            {
                _consentSteps[key] = ConsentStepState.NotAnswered;
                key.StepState = ConsentStepState.NotAnswered;
                key.IsChecked = false;
            }

            // Re-marks the current step unanswered and selects the first unanswered step again.
            this.MoveNext(ConsentStepState.NotAnswered);
        }

        public StateIterator(ConsentContext consentContext)
        {
            _consentContext = consentContext;
            _consentSteps = CreateConsentStepsDictionary(_consentContext.ConsentInfo.Checkboxes);
        }

        public IDictionary<ConsentCheckboxInfo, ConsentStepState> ConsentSteps
        {
            get
            {
                return _consentSteps;
            }
        }

        private Dictionary<ConsentCheckboxInfo, ConsentStepState> CreateConsentStepsDictionary(IEnumerable<ConsentCheckboxInfo> checkboxes)
        {
			var result = new Dictionary<ConsentCheckboxInfo, ConsentStepState>();

            int index = 0;
            foreach (var checkbox in checkboxes)
            {
                // Numbers the steps from zero in list order; adding the same checkbox twice
                // throws.
                checkbox.StepIndex = index;
                index++;

                result.Add(checkbox, ConsentStepState.NotAnswered);
            }

            return result;
        }
    }
}

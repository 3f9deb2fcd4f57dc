/*
 * Active while the user answers consent steps. Accepting records the current step, advances,
 * re-enters this state to notify listeners, and completes after the last step. Declining marks the
 * current step and every remaining step declined, then completes.
 */
using Model;
using Model.Consent;

namespace Gandalf.Consent.States
{
	public class InStepProgress : ConsentState
	{
		#region ctor / dtor / fields
		public InStepProgress(ConsentContext consentContext) : base(consentContext)
		{
			// Selects the first unanswered step as current while the context is built.
			_consentContext.Iterator.MoveNext(ConsentStepState.NotAnswered);
		}
		#endregion

		#region IConsentState
		public override void Exit()
		{
			_consentContext.ChangeState(_consentContext.Completed);
		}

		public override void StepState(ConsentStepState state)
		{
			if (state == ConsentStepState.Accepted)
			{
				_consentContext.Iterator.MoveNext(state);
				_consentContext.ChangeState(_consentContext.InStepProgress);

				if (IsLastStep())
				{
					_consentContext.ChangeState(_consentContext.Completed);
				}
			}
			else if (state == ConsentStepState.Declined)
			{
				DeclineStep(); 
			}
		}

		private void DeclineStep()
		{
			ConsentCheckboxInfo nextStep;

			// Each pass declines the current step and moves on; when no other unanswered step is
			// left, the last one is declined and the loop ends.
			do
			{
				nextStep = _consentContext.Iterator.PeekNextStep();
				_consentContext.Iterator.MoveNext(ConsentStepState.Declined);
				_consentContext.ChangeState(_consentContext.InStepProgress);
			} while(nextStep != null); // if nextStep is null, we were on the last one. 

			if (IsLastStep())
            {
				_consentContext.ChangeState(_consentContext.Completed);
                // Forwarded to the Completed state, which is now current.
                _consentContext.SubmitStatusForCurrentStep(ConsentStepState.Declined);
            }
		}

		private bool IsLastStep()
        {
			return _consentContext.Iterator.PeekNextStep() == null;
        }
		#endregion
	}
}

/*
 * Wizard header for the consent steps: both setters pick a step by index, give it a new state and
 * then make it the current step.
 */
using System.Collections.Generic;
using System.Linq;
using Gandalf.ViewModels.Common;
using Model;
using Model.Consent;

namespace Gandalf.Consent
{
    public class ConsentHeaderWizardViewModel : WizardStatusViewModel
    {
        #region ctor

        public ConsentHeaderWizardViewModel(List<WizardStepViewModel> steps, bool showProgressBar = true)
            : base(steps, showProgressBar)
        {
        }

        #endregion

        #region Update Steps state

        public void SetState(ConsentCheckboxInfo checkbox)
        {
            if(checkbox == null)
            {
                return;
            }

            // ElementAt throws ArgumentOutOfRangeException when StepIndex is past the last step. A
            // step that isn't a ConsentWizardStepViewModel becomes null and leaves CurrentStep
            // unchanged.
            var stepToChange = Steps.ElementAt(checkbox.StepIndex) as ConsentWizardStepViewModel;

            if(stepToChange == null)
            {
                return;
            }

            stepToChange.UpdateStepState(checkbox.StepState);

            CurrentStep = checkbox.StepIndex;
        }

        /// <summary>
        /// Works like SetState but takes the state and index directly, so no checkbox null check is
        /// needed.
        /// </summary>
        public void SetCurrentState(ConsentStepState state, int step)
        {
            var stepToChange = Steps.ElementAt(step) as ConsentWizardStepViewModel;

            if (stepToChange == null)
            {
                return;
            }

            stepToChange.UpdateStepState(state);

            CurrentStep = step;

        }



        #endregion
    }

}

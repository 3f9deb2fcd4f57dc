/*
 * Declares a stepwise consent flow: callers submit a ConsentStepState for the current step,
 * observe state through Change and learn of exit through WillExit.
 */
using System;

namespace Model
{
    public interface IConsentContext
    {
        event EventHandler<IConsentState> Change;

        event EventHandler WillExit;

        Consent.ConsentInfo ConsentInfo { get; }

        void SubmitStatusForCurrentStep(ConsentStepState state);

        IConsentState ConsentState { get; }

        Consent.ConsentCheckboxInfo CurrentStep { get; set; }

        Consent.ConsentCheckboxInfo PreviousStep { get; }

        IStateIterator Iterator { get; }
    }

    public enum ConsentStepState
    {
        Unknown,
        Declined,
        Accepted,
        Selected,
        NotAnswered,
        Done,
        /// <summary>
        /// Denied is an alias sharing Declined's value.
        /// </summary>
        Denied = Declined
    }
}

/*
 * State of a stepwise consent flow. Callers submit an answer for CurrentStep, listeners receive
 * state changes through Change, and WillExit signals leaving the flow.
 */
using System;
using CyveZo.App.Model.Consent;

namespace CyveZo.App.Model
{
    public interface IConsentContext
    {
        event EventHandler<IConsentState> Change;
        event EventHandler WillExit;

        void SubmitStatusForCurrentStep(ConsentStepState state);

        ConsentInfo ConsentInfo { get; }
        IConsentState ConsentState { get; }
        ConsentCheckboxInfo CurrentStep { get; set; }
        ConsentCheckboxInfo PreviousStep { get; }
        IStateIterator Iterator { get; }
    }
}

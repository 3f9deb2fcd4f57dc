/*
 * Holds the shared state of one consent run: the consent info, a step iterator, the current step,
 * the last persistence result, the dialog view model and the five state objects. States move the
 * flow by calling ChangeState, which enters the new state and then raises Change. The iterator is
 * built before the states because the in-progress state's constructor advances it to the first
 * unanswered step. The run starts in that state without its Enter being called.
 */
using System;
using System.Threading;
using System.Linq;
using Gandalf.Classes;
using Gandalf.Consent.ViewModels;
using Gandalf.ViewModels;
using Model;
using Model.Consent;

namespace Gandalf.Consent.States
{
    public class ConsentContext : IConsentContext
    {
        private readonly ConsentInfo _consentInfo;
        private readonly IStateIterator _stateIterator;
        private ConsentState _consentState;
        private ConsentDialogViewModel _dialog;
        private bool isConsentDialogOpen;
        private AutoResetEvent consentCloudHasResponseSignal = new AutoResetEvent(false);

        /// <summary>
        /// One instance of each state is created per context and reused for every transition.
        /// </summary>
        public readonly ConsentState InStepProgress;
        public readonly ConsentState Completed;
        public readonly ConsentState Done;
        public readonly ConsentState Failed;
        public readonly ConsentState Retry;

        public ConsentInfo ConsentInfo
        {
            get { return _consentInfo; }
        }

        public IStateIterator Iterator
        {
            get { return _stateIterator; }
        }

        public IConsentState ConsentState
        {
            get { return _consentState; }
        }

        public event EventHandler<IConsentState> Change;
        public event EventHandler WillExit;

        public ConsentContext(ConsentInfo consentInfo)
        {
            _consentInfo = consentInfo;
            _stateIterator = new StateIterator(this);
            _dialog = new ConsentDialogViewModel();

            InStepProgress = new InStepProgress(this);
            Completed = new Completed(this);
            Done = new Done(this);
            Failed = new FailedState(this);
            Retry = new RetryState(this);

            _consentState = InStepProgress;
        }

        public ConsentCheckboxInfo CurrentStep { get; set; }

        public ConsentResult ConsentResult { get; set; }

        public void SubmitStatusForCurrentStep(ConsentStepState state)
        {
            _consentState.StepState(state);
        }

        public void SetCurrentStep(ConsentCheckboxInfo newStep)
        {
            CurrentStep = newStep;
        }

        /// <summary>
        /// Returns the current step when it is first, otherwise the key one position earlier in the
        /// iterator's step dictionary. A step missing from the checkbox list gives index -1, so the
        /// lookup at -2 yields a null key.
        /// </summary>
        public ConsentCheckboxInfo PreviousStep
        {
            get
            {
                var index = GetIndex(CurrentStep);
                if (index == 0)
                {
                    return CurrentStep;
                }

                return Iterator.ConsentSteps.ElementAtOrDefault(index - 1).Key;
            }
        }

        /// <summary>
        /// Enter runs before Change is raised. If the entering state calls ChangeState itself,
        /// listeners receive that inner change first and the outer one after it.
        /// </summary>
        public void ChangeState(ConsentState state)
        {
            this._consentState = state;
            this._consentState.Enter();
            Change?.Invoke(this, state);
        }

        /// <summary>
        /// Releases the response signal and raises WillExit before the current state's Exit, which
        /// in the in-progress state moves the flow to Completed.
        /// </summary>
        public void Exit()
        {
            consentCloudHasResponseSignal.Set();

            WillExit?.Invoke(this, new EventArgs());
            _consentState.Exit();
        }

        private int GetIndex(ConsentCheckboxInfo item)
        {
            return _consentInfo.Checkboxes.IndexOf(item);
        }

        /// <summary>
        /// The first call opens a progress dialog and keeps the view model it returns. The open
        /// flag is only set here, so later calls rebuild that dialog's content instead of opening
        /// another.
        /// </summary>
        public void ShowConsentProgressDialog()
        {
            var dlgButtons = new System.Collections.Generic.List<DialogButtonViewModel>();
            dlgButtons.Add(DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonOK"), null));

            if (!isConsentDialogOpen)
            {
                isConsentDialogOpen = true;
                _dialog = _dialog.ShowProgressDialog(
                    new StringsIds("ConsentPopupTitlePleaseWait"),
                    new StringsIds("ConsentPopupBodyPleaseWait"),
                    dlgButtons,
                    UITestIDs.DialogBoxConsent
                );
                return;
            }

            _dialog.BuildSuccesResponse(
                new StringsIds("ConsentPopupTitlePleaseWait"), new StringsIds("ConsentPopupBodyPleaseWait"), dlgButtons, null, true);
        }

        public ConsentDialogViewModel ConsentDialog
        {
            get { return _dialog; }
        }
    }
}

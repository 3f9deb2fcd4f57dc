/*
 * Runs the final consent step: it advances the step iterator, shows a progress dialog, saves the
 * user's consent response, and then either switches the context to its failure state or turns the
 * same dialog into a success message. A minimum display time is kept by recording an end time
 * before the save and waiting out whatever remains after it. This means a fast save still leaves
 * the progress dialog visible for about three seconds. Pressing OK on the success dialog moves the
 * context to its done state and exits.
 */
namespace Gandalf.Consent.States
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Gandalf.Classes;
    using Model;
    using Model.Consent;
    using Gandalf.ViewModels;
    using Gandalf.ViewModels.Common;

    public class Completed : ConsentState
    {
        DateTime _timerEndTime;

        public Completed(ConsentContext consentContext) : base(consentContext)
        {
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the steps after each await run once the
        /// save and the remaining wait have finished.
        /// </summary>
        public override async void StepState(ConsentStepState state)
        {
            _consentContext.Iterator.MoveNext(state);

            _consentContext.ShowConsentProgressDialog();

            // The end time is taken before the save, so the save's own duration counts toward the
            // 3000 ms; e.g. a 1200 ms save leaves about 1800 ms to wait.
            TimerStart(interval: 3000);

            var response = CreateConsentResponse();

            var result = await _consentManager.PersistUserConsent(response);

            await WaitUntilIntervalElapsedAsync();

            HandleConsentResult(result, response);
        }

        void HandleConsentResult(ConsentResult result, ConsentResponse response)
        {
            _consentContext.ConsentResult = result;
            // The three failure results all lead to the Failed state; every other result,
            // including any not listed here, is treated as success.
            switch (result)
            {
                case ConsentResult.FailedDueToUpdatedConsentExtection:
                case ConsentResult.FailedDueToLatestApp:
                case ConsentResult.Failed:
                    _consentContext.ChangeState(_consentContext.Failed);
                    break;
                default:
                    ShowConsentSuccessResultDialog(response);
                    break;
            }
        }

        void ShowConsentSuccessResultDialog(ConsentResponse response)
        {
            var titleAndMessages = ConsentStatusMessages.CompletedTitleAndMessage(response);
            var buttons = new List<DialogButtonViewModel>
                {
                    DialogViewModelInitArguments.CreateDefaultButton(new StringsIds(LocalizedStrings_Auto.ConsentPopupButtonOK), null)
                };

            Action<DialogViewModel> handler = (dlg) =>
                {
                    // Handed to the dialog as its completion handler, which ConsentDialogViewModel
                    // calls after a button marked as a close button closes the dialog.
                    _consentContext.ChangeState(_consentContext.Done);
                    _consentContext.Exit();
                };

            _consentContext.ConsentDialog.BuildSuccesResponse(titleAndMessages.Item1, titleAndMessages.Item2, buttons, handler);
        }

        void TimerStart(double interval)
        {
            _timerEndTime = DateTime.Now.AddMilliseconds(interval);
        }

        async Task WaitUntilIntervalElapsedAsync()
        {
            var remainingTime = _timerEndTime - DateTime.Now;

            // Zero or negative remaining time means the save took longer than the interval, so no
            // delay is added.
            if (remainingTime.TotalMilliseconds > 0.0)
            {
                // The cast truncates fractional milliseconds; e.g. 1799.6 remaining becomes a 1799
                // ms delay.
                await Task.Delay((int)remainingTime.TotalMilliseconds);
            }
        }
    }
}

/*
 * Sends the user's consent answers again: shows the progress dialog and persists a response built
 * from the context. It then moves to Failed for Unknown, InternalServerError or
 * NoInternetConnection, and to Done for any other result.
 */
using System;
using Model;
using Model.Consent;
using MvvmCross.Platform;

namespace Gandalf.Consent.States
{
    public class RetryState : ConsentState
    {
        public RetryState(ConsentContext consentContext) : base(consentContext)
        {
        }

        public override void Exit()
        {
        }

        /// <summary>
        /// Async void, so ChangeState returns before the result arrives.
        /// </summary>
        public override async void Enter()
        {
            _consentContext.ShowConsentProgressDialog();
            var response = CreateConsentResponse();
            HandleConsentResult(await _consentManager.PersistUserConsent(response));
        }

        private void HandleConsentResult(ConsentResult result)
        {
	        // Stored first because the failed state reads it when entered.
	        _consentContext.ConsentResult = result;
	        switch (result)
	        {
		        case ConsentResult.Unknown:
		        case ConsentResult.InternalServerError:
		        case ConsentResult.NoInternetConnection:
			        _consentContext.ChangeState(_consentContext.Failed);
			        break;
		        default:
			        _consentContext.ChangeState(_consentContext.Done);
			        break;
	        }
        }
    }
}

/*
 * Base for consent states: stores the shared context and fetches the consent manager singleton,
 * blocking until its task completes; Enter, StepState and Exit do nothing unless overridden.
 */
using Model;
using Model.Consent;

namespace Gandalf.Consent.States
{
	public abstract class ConsentState : IConsentState
	{
		protected ConsentContext _consentContext;
        protected readonly IConsentManager _consentManager;

        public ConsentState( ConsentContext consentContext)
		{
			_consentContext = consentContext;
            var task = global::Common.Singleton.Get<IConsentManager>();
            task.Wait();
            _consentManager = task.Result;
		}

		public virtual void Enter()
		{
		}

		public virtual void StepState(ConsentStepState state)
		{

		}

		public virtual void Exit()
		{
		}

        protected ConsentResponse CreateConsentResponse()
        {
            return new ConsentResponse(_consentContext);
        }
	}

}

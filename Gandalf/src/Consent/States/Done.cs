/*
 * Final consent state; entering and exiting it do nothing.
 */
using Model;

namespace Gandalf.Consent.States
{
	public class Done : ConsentState
	{
		public Done(ConsentContext consentContext) : base(consentContext)
		{
		}

		public override void Exit()
		{
        }
	}
}

/*
 * Persists the terms-of-use decision as an integer user setting and answers queries by casting
 * that integer back to TermsState.
 */
using Gandalf.Extensions;
using Persistence;

namespace Gandalf.Managers.TermsManager
{
	public class TermsManager : ITermsManager
	{
		private readonly IPersistenceManager PersistenceManager;
		public enum TermsState
		{
			/// <summary>
			/// Unknown is the value ResetTerms writes. Declined and Accepted are the only values
			/// the queries treat as a decision.
			/// </summary>
			Unknown = -1,
			Declined = 1,
			Accepted = 2
		}

		const string TermsOfUseAccepted = "settings.terms.of.use.accepted";

		public TermsManager(IPersistenceManager persistenceManager)
		{
			PersistenceManager = persistenceManager;
		}

		public void AcceptTerms()
		{
			UpdateTermsState(TermsState.Accepted);
		}

		public void DeclineTerms()
		{
			UpdateTermsState(TermsState.Declined);
		}

		public void ResetTerms()
		{
			UpdateTermsState(TermsState.Unknown);
		}

		public bool IsTermsAccepted()
		{
			var termsState = GetTermsState();
			return TermsState.Accepted == termsState;
		}

		public bool IsTermsAcceptedOrDeclined()
		{
			var termsState = GetTermsState();
			return (TermsState.Accepted == termsState || TermsState.Declined == termsState);
		}

		private TermsState GetTermsState()
		{
			// The stored integer is cast without a check. A value outside the enum, such as 0, is
			// neither Accepted nor Declined, so both queries return false.
			return (TermsState) PersistenceManager.GetUserSettingAsInt(TermsOfUseAccepted);
		}

		private void UpdateTermsState(TermsState termsState)
		{
			PersistenceManager.SetUserSetting(TermsOfUseAccepted, (int) termsState);
		}
	}
}

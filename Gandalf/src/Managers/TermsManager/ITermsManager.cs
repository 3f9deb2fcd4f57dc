namespace Gandalf.Managers.TermsManager
{
	/// <summary>
	/// Acceptance state of the terms: undefined, accepted or declined.
	/// </summary>
	public interface ITermsManager
	{
		/// <summary>
		/// Sets the terms to accepted.
		/// </summary>
		void AcceptTerms();

		/// <summary>
		/// Sets the terms to declined.
		/// </summary>
		void DeclineTerms();

		/// <summary>
		/// Resets the status for terms to undefined.
		/// </summary>
		void ResetTerms();

		/// <summary>
		/// Determines whether the terms are accepted.
		/// </summary>
		/// <returns><c>true</c> if terms are accepted; otherwise, <c>false</c>.</returns>
		bool IsTermsAccepted();

		/// <summary>
		/// Determines whether the terms are accepted or declined.
		/// </summary>
		/// <returns><c>true</c> if terms are accepted or declined; otherwise, <c>false</c>.</returns>
		bool IsTermsAcceptedOrDeclined();
	}
}

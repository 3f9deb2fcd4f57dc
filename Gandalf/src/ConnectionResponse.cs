/*
 * Holds the result of a session connect attempt and turns a connection issue into text for the
 * user.
 */
using System;

namespace Gandalf
{
	public class ConnectionResponse
	{
		public ConnectionResponse(bool didConnect, SessionConnectionIssue connectionIssue)
		{
			// A failed connection must name a cause, but a successful one may carry any issue
			// value, including None.
			if (!didConnect && connectionIssue == SessionConnectionIssue.None)
			{
				throw new ArgumentException("Issue cannot be none", nameof(connectionIssue));
			}

			DidConnect = didConnect;
			ConnectionIssue = connectionIssue;
		}

		public bool DidConnect { get; }
		public SessionConnectionIssue ConnectionIssue { get; }
	}

	public static class ConnectivityIssuePresenterMapper
	{
		public static string GetText(SessionConnectionIssue sessionConnectionIssue)
		{
			// AuthorizationFailure and NoNetwork each get a message. None and any other value fall
			// through to null, so callers must handle a missing text.
			switch (sessionConnectionIssue)
			{
				case SessionConnectionIssue.AuthorizationFailure:
					return "Authorization failure.";
				case SessionConnectionIssue.NoNetwork:
					return "Connection issues. Check your network connection!";
			}

			return null;
		}
	}
}

/*
 * Holds the three values a session connect needs, and supplies them from the embedded local file
 * when that file is present.
 */
namespace Gandalf
{
	public class SessionIDs
	{
		public SessionIDs(string apiKey, string sessionID, string userToken)
		{
			APIKey = apiKey;
			SessionID = sessionID;
			UserToken = userToken;
		}

		public string APIKey { get; }

		public string SessionID { get; }

		public string UserToken { get; }
	}

	public class SessionIDsGenerator : ISessionIDsGenerator
	{
		readonly string APIKey;
		readonly string SessionID;
		readonly string UserToken;

		/// <summary>
		/// The IDs are loaded once, at construction. Without the embedded file all three stay null,
		/// and GenerateIDs then returns nulls.
		/// </summary>
		public SessionIDsGenerator(Model.IHearingModel hearingModel)
		{
			var idLoader = new LocalSessionIDsLoader();
			if (idLoader.ContainsLocalConfFile)
			{
				var localIDs = idLoader.GetLocalIDs();
				APIKey = localIDs.APIKey;
				SessionID = localIDs.SessionID;
				UserToken = localIDs.UserToken;
			}
		}

		public SessionIDs GenerateIDs()
		{
			// Each call returns a new object holding the same loaded values.
			return new SessionIDs(APIKey, SessionID, UserToken);
		}
	}
}

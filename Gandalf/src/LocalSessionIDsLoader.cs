/*
 * Reads session credentials from a JSON resource embedded in this assembly, when one was built in,
 * and converts them into SessionIDs.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Gandalf
{
	public class LocalSessionIDsLoader
	{
		readonly Stream Resource;

		const string OpenTokIDsResources = "Gandalf.opentok_ids.json";

		public LocalSessionIDsLoader()
		{
			// The resource stream is opened once here. It is null when the resource is absent, and
			// ContainsLocalConfFile reports that.
			Resource = typeof(LocalSessionIDsLoader).GetTypeInfo().Assembly.GetManifestResourceStream(OpenTokIDsResources);
		}

		public bool ContainsLocalConfFile => Resource != null;

		public SessionIDs GetLocalIDs()
		{
			// Call this only when ContainsLocalConfFile is true. The JSON properties ApiKey,
			// SessionID and UserToken fill LocalOTIDs, and any missing property stays null.
			var localOTIDs = JsonConvert.DeserializeObject<LocalOTIDs>(new StreamReader(Resource).ReadToEnd());
			return new SessionIDs(localOTIDs.ApiKey, localOTIDs.SessionID, localOTIDs.UserToken);
		}

		class LocalOTIDs
		{
			public string ApiKey { get; set; }

			public string SessionID { get; set; }

			public string UserToken { get; set; }
		}
	}
}

using Gandalf.Classes;

namespace Gandalf.Nudging
{
	/// <summary>
	/// Tips and the user's progress on them, kept in a JSON file and matched by their text key.
	/// </summary>
	public class NudgingCache : AbstractItemCache<NudgeInformation>
	{
		private const string LocalDataFileName = "NudgingCache.json";

		public NudgingCache() : this(LocalDataFileName)
		{
		}

		protected NudgingCache(string filename) : base(filename)
		{
			Items = Load();
		}

		protected override bool AreSameIdentity(NudgeInformation a, NudgeInformation b)
		{
			return a.NudgeKey == b.NudgeKey;
		}
	}

	/// <summary>
	/// The functional tips.
	/// </summary>
	public class NudgeFunctionalCache : NudgingCache
	{
		public NudgeFunctionalCache() : base("NudgeFunctionalCache.json")
		{
		}
	}

	/// <summary>
	/// The motivational tips.
	/// </summary>
	public class NudgeMotivationalCache : NudgingCache
	{
		public NudgeMotivationalCache() : base("NudgeMotivationalCache.json")
		{
		}
	}
}

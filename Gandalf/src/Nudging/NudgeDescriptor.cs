namespace Gandalf.Nudging
{
	/// <summary>
	/// One tip as the brand's tip list (JSON) describes it.
	/// </summary>
	public class NudgeDescriptor
	{
		/// <summary>
		/// String keys of the tip's header and body text.
		/// </summary>
		public string NudgeKeyHeader { get; set; }
		public string NudgeKey { get; set; }
		public string NudgeImage { get; set; }
		public TipType TipType { get; set; }
		public NudgeItem NudgeItem { get; set; }

		/// <summary>
		/// Days after the last tip before this one may be shown.
		/// </summary>
		public int StartDay { get; set; }

		/// <summary>
		/// The program environment the tip belongs to; 0 for none.
		/// </summary>
		public uint EnvironmentID { get; set; }

		/// <summary>
		/// 1 for a tip that the archive leaves out while Satisfy is activated.
		/// </summary>
		public int Satisfy { get; set; }

		public int UseCountBeforeSkip { get; set; }
		public GuidingTipGroup GuidingTipGroup { get; set; }
	}
}

namespace Gandalf.Managers
{
	public enum BatteryLevel
	{
		NotUsed = -1,
        NotConnected = 0,
		/// <summary>
		/// Counting up from NotConnected at 0, Empty is 1, Half is 5 and Full is 10.
		/// </summary>
		Empty,
		Level2,
		Level3,
		Level4,
		Half,
		Level6,
		Level7,
		Level8,
		Level9,
		Full
	}
}

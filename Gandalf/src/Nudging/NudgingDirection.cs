namespace Gandalf.Nudging
{ 
	/// <summary>
	/// Arrow placement for a tip; NoArrow is 5.
	/// </summary>
	public enum NudgeArrowDirection
	{
		Up = 0,
		Down = 1,
		Left = 2,
		Right = 3,
		LeftAndRight = 4,
		NoArrow = 5
	}

	/// <summary>
	/// Down and Right name the two directions by the way the arrow points.
	/// </summary>
	public enum NudgeDirection
	{
		Vertical = 0,
		Horizontical = 1,
		Down = Vertical,
		Right = Horizontical,
		// The Android tip's name for the sideways direction.
		Left_Right = Horizontical
	}

	public enum GuidingTipGroup
	{
		Program,
		QuickButtons,
		SoundEnhancer,
		MyMenu,
		GeneralHIInfo
	}
}

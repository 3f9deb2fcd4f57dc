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

	public enum NudgeDirection
	{
		Vertical = 0,
		Horizontical = 1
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

namespace Gandalf.ViewModels.Nudging
{
	/// <summary>
	/// A window on the screen that a tip points at, in pixels.
	/// </summary>
	public class NudgeRectangle
	{
		public float NudgeWindowX { get; set; }
		public float NudgeWindowY { get; set; }
		public float NudgeWindowWidth { get; set; }
		public float NudgeWindowHeight { get; set; }
	}
}

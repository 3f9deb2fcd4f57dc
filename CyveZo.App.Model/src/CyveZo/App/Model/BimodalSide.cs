/*
 * Names which side, if any, a bimodal setup applies to.
 */
namespace CyveZo.App.Model
{
	public enum BimodalSide
	{
		None,
		Left,
		Right
	}
}

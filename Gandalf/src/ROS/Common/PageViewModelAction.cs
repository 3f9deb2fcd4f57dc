/*
 * Lists page actions: undefined, apply, roll back, or roll back to dispenser.
 */
namespace Gandalf.ROS.Common
{
	public enum PageViewModelAction
	{
		Undefined,
		Apply,
		RollBack,
		RollBackDispenser
	}
}

/*
 * Lists which package a rollback applied: none, the rollback, or the dispenser.
 */
namespace Gandalf.ROS.Common
{
	public enum RftRollBackAppliedPackage
	{
		None,
		Rollback,
		Dispenser
	}
}

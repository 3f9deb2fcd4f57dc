/*
 * Declares a read-only check of whether touch sounds are enabled.
 */
namespace Gandalf.Managers
{
    public interface ITouchSound
	{
		bool IsTouchSoundsEnabled {get;}
	}
}

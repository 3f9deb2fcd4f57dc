/*
 * Declares a read-only check of whether the application is active.
 */
namespace Gandalf.ROS
{
    public interface IApplicationStateReporter
    {
        bool IsApplicationActive { get; }
    }
}

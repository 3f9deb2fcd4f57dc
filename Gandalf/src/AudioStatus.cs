/*
 * Reports a subscriber's audio state. Unknown is zero, so it is the default value.
 */
namespace Gandalf
{
    public enum AudioStatus
    {
        Unknown,
        DefinitelyUnmuted
    }
}

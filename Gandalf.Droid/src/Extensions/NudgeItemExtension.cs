/*
 * Turns a NudgeItem into a tag string of its numeric value; for example, value 3 gives "3".
 */
using Gandalf.Nudging;

namespace Gandalf.Droid.Extensions
{
    public static class NudgeItemExtension
    {
        public static string ToNudgeItemTag(this NudgeItem nudgeItem)
        {
            return ((int)nudgeItem).ToString() + string.Empty;
        }
    }
}

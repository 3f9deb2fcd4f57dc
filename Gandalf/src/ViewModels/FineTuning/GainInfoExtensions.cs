/*
 * Converts between a GainInfo's integer band gains and inverted 0–1 slider positions, where
 * MaxValue maps to 0 and MinValue to 1; the band getters and SetValuesFromUI both go through the
 * ToFloat/ToInt pair.
 */
using Model;

namespace Gandalf.ViewModels.FineTuning
{
    public static class GainInfoExtensions
    {
        public static float ToFloat(this GainInfo info, int value)
        {
            float view = (float)(value - info.MinValue) / (info.MaxValue - info.MinValue);
            return 1.0f - view;
        }

        /// <summary>
        /// Inverse of ToFloat; the int cast truncates toward zero. With MinValue -6 and MaxValue 6,
        /// position 0.25 gives 0.75·12 = 9, then 9 - 6 = 3.
        /// </summary>
        public static int ToInt(this GainInfo info, float value)
        {
            return (int)((1.0f - value) * (info.MaxValue - info.MinValue)) + info.MinValue;
        }

        public static float GetBassViewValue(this GainInfo info)
        {
            return info.ToFloat(info.Bass);
        }

        public static float GetMiddleViewValue(this GainInfo info)
        {
            return info.ToFloat(info.Middle);
        }

        public static float GetTrebleViewValue(this GainInfo info)
        {
            return info.ToFloat(info.Treble);
        }

        public static void SetValuesFromUI(this GainInfo info, float bass, float middle, float treble)
        {
            info.Bass = info.ToInt(bass);
            info.Middle = info.ToInt(middle);
            info.Treble = info.ToInt(treble);
        }
    }
}

// Stand-in for Mono.Android (not served): Android.Content.Res.ColorStateList, a colour per view state.
using System.Linq;

namespace Android.Content.Res
{
    /// <summary>
    /// The colour for a state set is that of the first entry whose states it all has.
    /// </summary>
    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] _states;
        private readonly int[] _colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            _states = states;
            _colors = colors;
        }

        public int DefaultColor => _colors.Length > 0 ? _colors[0] : 0;

        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            for (var i = 0; i < _states.Length; i++)
            {
                if (_states[i].All(s => s < 0 ? !stateSet.Contains(-s) : stateSet.Contains(s)))
                {
                    return _colors[i];
                }
            }

            return defaultColor;
        }

        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
    }
}

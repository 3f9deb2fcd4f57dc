/*
 * Tints a Switch's thumb and track with color state lists, using either explicit colors or fixed
 * theme colors taken from SharedThemeManager.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Gandalf.Droid.Utils;

namespace Gandalf.Droid.Extensions
{
    public static class SwitchExtensions
    {
        public static void TintDefaultColors(this Switch switchWidget)
        {
            // Both checked parts use the dark Brand color, the unchecked thumb uses the light
            // Background2, and the unchecked track and the disabled state share the dark Element.
            switchWidget.Tint(
                SharedThemeManager.DarkTheme.Brand.ToDroidColor(),
                SharedThemeManager.LightTheme.Background2.ToDroidColor(),
                SharedThemeManager.DarkTheme.Brand.ToDroidColor(),
                SharedThemeManager.DarkTheme.Element.ToDroidColor(),
                SharedThemeManager.DarkTheme.Element.ToDroidColor()
           );
        }

        public static void Tint(this Switch switchWidget, Color thumbChecked, Color thumbUncheck, Color trackChecked, Color trackUncheck, Color disabled)
        {
            // A ColorStateList uses the first entry that matches, so order matters: a disabled
            // switch hits the first entry whatever its checked state, and only enabled switches
            // reach the unchecked or checked entries. A negative attribute means the state is
            // absent.
            int[][] states = new int[][]
            {
                new int[] { -global::Android.Resource.Attribute.StateEnabled },
                new int[] { -global::Android.Resource.Attribute.StateChecked },
                new int[] { global::Android.Resource.Attribute.StateChecked }
            };

            int[] thumbColors = new int[]
            {
                (int)disabled,
                (int)thumbUncheck,
                (int)thumbChecked
            };
            int[] trackColors = new int[]
            {
                (int)disabled,
                (int)trackUncheck,
                (int)trackChecked
            };

            switchWidget.ThumbDrawable.TintDrawable(new ColorStateList(states, thumbColors));
            switchWidget.TrackDrawable.TintDrawable(new ColorStateList(states, trackColors));
        }
    }
}

/*
 * Makes a switch whose thumb and track take one theme color when checked and another when not,
 * reading both from SharedThemeManager.DarkTheme. Every constructor, including the JNI handle one
 * used when the runtime wraps an existing Java object, calls Initialize, so each path gets the
 * tint.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("TelneRel")]
    public class BrandSwitch : Switch
    {
        public BrandSwitch(Context context) : base(context)
        {
            Initialize();
        }

        public BrandSwitch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public BrandSwitch(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public BrandSwitch(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        protected BrandSwitch(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        /// <summary>
        /// Thumb and track get identical tint lists. Android picks the first state set that matches
        /// the current state, so the checked entry must come before the empty set, which matches
        /// any state; in the other order the switch would always show SliderTrack.
        /// </summary>
        private void Initialize()
        {
            // Both colors are read once, at construction, so a later change to the theme does not
            // reach a switch that already exists.
            ThumbTintList = new ColorStateList(
                new int[][] {
                    new int[] { global::Android.Resource.Attribute.StateChecked },
                    new int[0],
                },
                new int[] {
                    SharedThemeManager.DarkTheme.Brand.ToRGB(),
                    SharedThemeManager.DarkTheme.SliderTrack.ToRGB()
                });

            TrackTintList = new ColorStateList(
                new int[][] {
                    new int[] { global::Android.Resource.Attribute.StateChecked },
                    new int[0],
                },
                new int[] {
                    SharedThemeManager.DarkTheme.Brand.ToRGB(),
                    SharedThemeManager.DarkTheme.SliderTrack.ToRGB()
                });
        }
    }
}

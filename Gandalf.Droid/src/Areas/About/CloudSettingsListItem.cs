/*
 * A LinearLayout whose background shows the dark theme's brand color while the view is selected
 * and is transparent otherwise. Every constructor calls Initialize, so the background is set
 * whether the view is created in code, inflated from XML or wrapped from an existing Java
 * instance.
 */
using System;
using Gandalf.Droid.Extensions;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace Gandalf.Droid.Areas.About
{
    /// <summary>
    /// Registers the type with Java under this plain name, so layout XML can refer to it.
    /// </summary>
    [Register("CloudSettingsListItem")]
    public class CloudSettingsListItem : LinearLayout
    {
        public CloudSettingsListItem(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public CloudSettingsListItem(Context context) : base(context)
        {
            Initialize();
        }

        public CloudSettingsListItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public CloudSettingsListItem(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public CloudSettingsListItem(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            var drawable = new StateListDrawable();
            drawable.AddState(new int[] { Android.Resource.Attribute.StateSelected }, new ColorDrawable(SharedThemeManager.DarkTheme.Brand.ToDroidColor()));
            // An empty state set matches any state, and the drawable uses the first entry that
            // matches, so this fallback has to be added after the selected entry or it would hide
            // it.
            drawable.AddState(new int[0], new ColorDrawable(Color.Transparent));
            Background = drawable;
        }
    }
}

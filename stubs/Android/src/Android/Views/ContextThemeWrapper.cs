// Stand-in for Mono.Android (not served): Android.Views.ContextThemeWrapper, a context with a theme.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        private Resources.Theme _theme;

        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
        {
            ThemeResId = themeResId;
        }

        protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ThemeResId { get; private set; }

        /// <summary>
        /// The theme is made without ThemeResId, which SetTheme only records; Android applies that
        /// resource to the theme it returns.
        /// </summary>
        public override Resources.Theme Theme => _theme ??= new Resources.Theme();

        public override void SetTheme(int resid) => ThemeResId = resid;
    }
}

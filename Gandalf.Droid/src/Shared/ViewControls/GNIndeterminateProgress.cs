/*
 * Shows a looping progress animation as an image view, tinted in the theme's Brand color, and sets
 * this up from every constructor.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Android.Runtime.Register("gandalf/droid/shared/viewcontrols/GNIndeterminateProgress")]
    public class GNIndeterminateProgress : ImageView
    {
        public GNIndeterminateProgress(Context context) : base(context)
        {
            Initialize();
        }

        public GNIndeterminateProgress(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public GNIndeterminateProgress(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// The drawable must be set before tinting and starting, since both helper extensions act
        /// on the image this view currently holds.
        /// </summary>
        private void Initialize()
        {
            SetImageResource(Resource.Drawable.indeterminate_progress);
            this.TintImage(SharedThemeManager.DarkTheme.Brand.ToDroidColor());
            // The animation is started here at construction, with no condition on visibility.
            this.StartAnimationDrawable();
        }
    }
}

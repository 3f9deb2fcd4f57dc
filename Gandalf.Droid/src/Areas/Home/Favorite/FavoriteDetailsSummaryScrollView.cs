/*
 * A ScrollView registered under a fixed Java name whose only change is reporting the light theme's
 * divider colour as SolidColor, which Android uses when drawing the fading edges.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    /// <summary>
    /// The Register name lets layout XML refer to this class by a plain tag.
    /// </summary>
    [Register("FavoriteDetailsSummaryScrollView")]
    public class FavoriteDetailsSummaryScrollView : ScrollView
    {
        public override int SolidColor
        {
            get
            {
                return SharedThemeManager.LightTheme.Divider.ToDroidColor();
            }
        }

        public FavoriteDetailsSummaryScrollView(Context context) : base(context)
        {

        }

        public FavoriteDetailsSummaryScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public FavoriteDetailsSummaryScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {

        }
    }
}

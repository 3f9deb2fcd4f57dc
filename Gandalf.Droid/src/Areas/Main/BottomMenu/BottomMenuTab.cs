/*
 * A bottom-menu tab that stacks an icon above a single-line caption and pins a circular badge over
 * the icon's top-right corner. Every constructor runs Initialize, which creates the three children
 * once. OnMeasure sizes them and OnLayout places them from those measured sizes, so layout relies
 * on a prior measure pass. SetupTab must run before SetupColors, because tinting reads the icon's
 * drawable, which exists only once an image is set. UpdateBadge later shows, hides or rebinds the
 * badge.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using Gandalf.Classes;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.UpdatesAndRequests;

namespace Gandalf.Droid.Areas.Main.BottomMenu
{
    public class BottomMenuTab : ViewGroup
    {
        ImageView _icon;
        GNBadge _badge;
        TextView _text;

        RippleDrawable _darkRippleDrawable;

        public ColorStyles ColorTheme { get; set; }
        public int TabIndex { get; set; }

        public BottomMenuTab(Context context) : base(context) => Initialize();
        public BottomMenuTab(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize();
        public BottomMenuTab(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Initialize();

        void Initialize()
        {            
            // Copying the parent's state lets the icon follow the tab's Selected value, which is
            // what makes the selected colour list from SetupColors switch.
            _icon = new ImageView(Context) { DuplicateParentStateEnabled = true };
            AddView(_icon);

            _text = new TextView(Context);
            _text.SetTextColor(Color.White);
            _text.Gravity = GravityFlags.Center;
            _text.DuplicateParentStateEnabled = true;
            // Caption size and font always come from the light theme's active bottom-menu style,
            // whatever ColorTheme holds.
            _text.TextSize = SharedThemeManager.LightTheme.FontStyles.BottomMenuActive.Size;
            _text.Typeface = SharedThemeManager.LightTheme.FontStyles.BottomMenuActive.FullName.GetTypefaceFromString();
            _text.Gravity = GravityFlags.Center;
            _text.SetSingleLine(true);
            _text.Ellipsize = TextUtils.TruncateAt.End;
            AddView(_text);

            // The badge is added after the icon and caption, so it is drawn on top of them.
            _badge = ViewGroupExtensions.InitAndAdd<GNBadge>(this);

            _darkRippleDrawable = new RippleDrawable(ColorStateListFactory.CreatePressedList(SharedThemeManager.DarkTheme.Element, SharedThemeManager.DarkTheme.Element), null, null);
            Background = _darkRippleDrawable;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var height = MeasureSpec.GetSize(heightMeasureSpec);
            var width = MeasureSpec.GetSize(widthMeasureSpec);

            // The caption gets the full tab width, so centre gravity centres it in the tab and
            // long titles are cut with an ellipsis at the end.
            _text.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost)); // exact width, full height
            _icon.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));

            // make square, i.e. circle
            _badge.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Unspecified), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));
            // For example, a badge that measures 18 wide and 24 high gets a diameter of 24 and is
            // then remeasured to exactly 24 by 24.
            var diameter = Math.Max(_badge.MeasuredHeight, _badge.MeasuredWidth);
            _badge.Measure(MeasureSpec.MakeMeasureSpec(diameter, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(diameter, MeasureSpecMode.Exactly));

            // The height is only the caption plus the icon, so the badge adds nothing to it; the
            // width takes the size from the spec as it is.
            SetMeasuredDimension(width, _text.MeasuredHeight + _icon.MeasuredHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var height = b - t;

            // The caption is pinned to the bottom edge, and the icon is stacked directly above it.
            _text.Layout(0, height - _text.MeasuredHeight, MeasuredWidth, height);
            
            int top = (height - _text.MeasuredHeight - _icon.MeasuredHeight);
            // For example, a tab 100 wide with a 24-wide icon gives iconLeft 38 and iconRight 62.
            int iconLeft = (MeasuredWidth / 2) - (_icon.MeasuredWidth /2);
            int iconRight = (MeasuredWidth / 2) + (_icon.MeasuredWidth / 2);
            _icon.Layout(iconLeft, top, iconRight, height - _text.MeasuredHeight);
         
            // The badge starts a quarter of the icon width left of the icon's right edge. With the
            // numbers above, badgeLeft is 62 - 6 = 56, so the badge overlaps the corner.
            int badgeLeft = _icon.Right - _icon.MeasuredWidth / 4;
            int badgeRight = badgeLeft + _badge.MeasuredWidth;

            _badge.Layout(badgeLeft, _icon.Top, badgeRight, _icon.Top + _badge.MeasuredHeight);
        }

        public void SetupTab(int drawableId, StringsIds title)
        {
            _icon.SetImageResource(drawableId);
            _text.Text = title.Text;
            // Clearing Selected makes the colour lists show their unselected colour until the tab
            // is selected.
            Selected = false;
        }

        public void SetupColors(ColorStyles colorStyles)
        {
            var theme = SharedThemeManager.GetTheme(colorStyles);

            // The list switches between the theme's ElementContrast and Element colours on the
            // selected state.
            var lists = ColorStateListFactory.CreateSelectedList(theme.ElementContrast, theme.Element);
            _icon?.Drawable.SetTintList(lists);
            _text?.SetTextColor(lists);
        }

        public void UpdateBadge(BadgeViewModel badgeViewModel, bool showBadge)
        {
            // A null model hides the badge but keeps the previous DataContext.
            if (badgeViewModel == null)
            {
                _badge.Visibility = ViewStates.Gone;
                return;
            }

            _badge.Visibility = showBadge ? ViewStates.Visible : ViewStates.Gone;

            // The model is bound even when showBadge is false, so the badge already holds current
            // data when it is shown.
            _badge.DataContext = badgeViewModel;
        }
    }
}

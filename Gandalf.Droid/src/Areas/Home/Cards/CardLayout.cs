/*
 * Lays out a card as a stack of full-size background layers, with a strip of smart buttons along
 * the bottom and a center container above it. Initialize builds every child once and adds them in
 * the order that sets their drawing order, so later views paint over the background ones.
 * OnMeasure sizes the background layers to the whole card, or to half its width for the left and
 * right halves. It then caps the smart buttons strip and gives the center container whatever
 * height is left. OnLayout places each child from those measured sizes, and the center container
 * ends where the strip begins.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Platform.Droid.Views;
using Gandalf.Droid.Areas.Home.Cards.CardCenter;
using Gandalf.Droid.Areas.Home.Cards.SmartButtons;
using Gandalf.Droid.Extensions;
using Android.Support.V4.Content;

namespace Gandalf.Droid.Areas.Home.Cards
{
    public class CardLayout : ViewGroup
    {
        #region views

        // Outlets
        protected TextView _centerVolume;
        protected TextView _leftLabel;
        protected TextView _rightLabel;
        protected CenterCardLayout _cardCenterContainer;

        protected View _cardBackgroundColorLeft;
        protected View _cardBackgroundColorRight;
        protected View _cardBackgroundColor;

        protected SmartButtonsContainer _smartButtonsContainer;

        protected ImageView _cardBgImage;

        protected View _centerUnmuteActionView;

        #endregion

        protected readonly Paint TopShine = new Paint();
        protected readonly Path RoundedPath = new Path();
        protected readonly RectF RoundedRect = new RectF();

        /// <summary>
        /// Height given to the smart buttons strip in the latest OnMeasure; it is 0 when the strip
        /// is Gone.
        /// </summary>
        int smartButtonsHeight;
        /// <summary>
        /// 75dp converted to pixels once in Initialize; this is the upper bound for
        /// smartButtonsHeight.
        /// </summary>
        int defaultSmartButtonsHeight;

        int _topShineHeight;

        public CardLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Card Top Shine
            _topShineHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 2, Context.Resources.DisplayMetrics);
            TopShine.Color = SharedThemeManager.DarkTheme.Background.ToDroidColor(1);
            // 51 of 255, that is 20% opacity, applied on top of the theme colour.
            TopShine.Alpha = 51;
            TopShine.SetStyle(Paint.Style.Fill);
            TopShine.StrokeWidth = _topShineHeight;
            TopShine.AntiAlias = true;

            defaultSmartButtonsHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 75, Context.Resources.DisplayMetrics);

            // Card BG
            _cardBackgroundColor = new View(Context);
            _cardBackgroundColorLeft = new View(Context);
            _cardBackgroundColorRight = new View(Context);
            // Children are drawn in the order they are added: the three colour layers first, then
            // the image, then the smart buttons, and the center container on top.
            AddView(_cardBackgroundColor);
            AddView(_cardBackgroundColorLeft);
            AddView(_cardBackgroundColorRight);

            _cardBgImage = new ImageView(Context);
            _cardBgImage.SetScaleType(ImageView.ScaleType.CenterCrop);
            _cardBgImage.Id = Resource.Id.card_BgImage;
            AddView(_cardBgImage);

            // Card Bottom Container (Smart Buttons)
            _smartButtonsContainer = new SmartButtonsContainer(Context);
            _smartButtonsContainer.Orientation = Android.Widget.Orientation.Horizontal;
            _smartButtonsContainer.SetDividerDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.shape_divider_card));
            _smartButtonsContainer.ShowDividers = ShowDividers.Middle;
            _smartButtonsContainer.SetBackgroundResource(Resource.Drawable.shape_card_bottom_background);
            AddView(_smartButtonsContainer);

            // Card Center Container
            _cardCenterContainer = new CenterCardLayout(Context, _cardBackgroundColorLeft, _cardBackgroundColorRight);
            AddView(_cardCenterContainer);

            // Assigned after AddView; the center container gets the same strip instance that is
            // placed at the bottom of the card.
            _cardCenterContainer.SmartButtonsContainer = _smartButtonsContainer;

            // Card Element
            Background = ContextCompat.GetDrawable(Context, Resource.Drawable.round_corners);
            // Clips the card and its children to the outline of the rounded background drawable.
            ClipToOutline = true;

            // Lets children draw beyond their own bounds inside the card.
            SetClipChildren(false);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Only the sizes are read and the measure modes are ignored, so the card always takes
            // the full size offered.
            int wh = MeasureSpec.GetSize(heightMeasureSpec);
            int ww = MeasureSpec.GetSize(widthMeasureSpec);

            _cardBgImage.Measure(MeasureSpec.MakeMeasureSpec(ww, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(wh, MeasureSpecMode.Exactly));
            // Each half gets ww / 2, rounded down; OnLayout gives the spare pixel of an odd width
            // to the right half.
            _cardBackgroundColorLeft.Measure(MeasureSpec.MakeMeasureSpec(ww / 2, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(wh, MeasureSpecMode.Exactly));
            _cardBackgroundColorRight.Measure(MeasureSpec.MakeMeasureSpec(ww / 2, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(wh, MeasureSpecMode.Exactly));
            _cardBackgroundColor.Measure(MeasureSpec.MakeMeasureSpec(ww, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(wh, MeasureSpecMode.Exactly));

            // Caps the strip at half the card height: with 75dp at 150px, a 300px card gives
            // 150px, while a 200px card gives 100px.
            smartButtonsHeight = defaultSmartButtonsHeight > wh / 2 ? wh / 2 : defaultSmartButtonsHeight;
            if (_smartButtonsContainer.Visibility == ViewStates.Gone) {
                smartButtonsHeight = 0;
            }
            _smartButtonsContainer.Measure(MeasureSpec.MakeMeasureSpec(ww, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(smartButtonsHeight, MeasureSpecMode.Exactly));
            // The center container takes the rest: 200 - 100 = 100px in the example above, or the
            // full height when the strip is Gone.
            var centerCardHeight = System.Math.Abs(wh - smartButtonsHeight);
            _cardCenterContainer.Measure(MeasureSpec.MakeMeasureSpec(ww, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(centerCardHeight, MeasureSpecMode.Exactly));
            SetMeasuredDimension(ww, wh);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _cardBackgroundColor.Layout(0, 0, _cardBackgroundColor.MeasuredWidth, _cardBackgroundColor.MeasuredHeight);
            _cardBackgroundColorLeft.Layout(0, 0, _cardBackgroundColorLeft.MeasuredWidth, _cardBackgroundColorLeft.MeasuredHeight);
            // Runs from the left half's width to the full width, for example 50..101 for a 101px
            // card, so the right half is 51px wide.
            _cardBackgroundColorRight.Layout(_cardBackgroundColorLeft.MeasuredWidth, 0, Width, _cardBackgroundColorLeft.MeasuredHeight);
            _cardBgImage.Layout(0, 0, _cardBgImage.MeasuredWidth, _cardBgImage.MeasuredHeight);
            // Pins the strip to the bottom edge using its measured height.
            _smartButtonsContainer.Layout(0, Math.Abs(Height - _smartButtonsContainer.MeasuredHeight), Width, Height);
            // Must follow the strip's Layout call, because its bottom edge is read from the
            // strip's new Top.
            _cardCenterContainer.Layout(0, 0, Width, _smartButtonsContainer.Top);
        }
    }
}

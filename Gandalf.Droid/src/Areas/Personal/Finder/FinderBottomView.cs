/*
 * Builds a vertical bottom panel with a title, a subtitle and two signal-progress rows, all
 * created in code and bound to an RSSIViewModel once a data context is available. Initialize
 * converts dp sizes to pixels, adds the children in a fixed order, then sets their layout params
 * and bindings. OnMeasure splits a shared signal area between the two rows, or gives all of it to
 * one row when the other is Gone. OnLayout then repositions the top border, the header background
 * and a lone visible row.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Cross.Converters;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.Finder
{
    public class FinderBottomView : BindableLinearLayout
    {
        // Title and subtitle views
        LabelControl _title;
        LabelControl _information;
        View _informationBackground;
        // Signal views
        View _topBorder;
        FinderProgress _leftSignalsView;
        FinderProgress _rightSignalsView;

        int _borderHeight;
        /// <summary>
        /// Pixel size of the 11dp margin used beside the labels and above and below the signal
        /// rows.
        /// </summary>
        int _marginLeftRight;
        /// <summary>
        /// Pixel height of the whole signal area: each row gets half of it when both are visible,
        /// or all of it when it is alone.
        /// </summary>
        private int _signalsHeight;
        private int _signalsMargin;

        public FinderBottomView(Context context) : base(context)
        {
            Initialize();
        }

        public FinderBottomView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FinderBottomView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        // Setting up the views we want to show
        private void Initialize()
        {
            Orientation = Orientation.Vertical;

            this.AddLinearLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // Each size is converted from dp to pixels for the screen density and truncated to
            // int. At density 2, the 94dp signal area becomes 188 px.
            _borderHeight = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 1f, Context.Resources.DisplayMetrics);
            _signalsHeight = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 94f, Context.Resources.DisplayMetrics);
            _signalsMargin = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 25, Context.Resources.DisplayMetrics);
            _marginLeftRight = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 11, Context.Resources.DisplayMetrics);

            // The background view is added first so that it is drawn beneath the title and
            // subtitle, which OnLayout later stretches it behind.
            _informationBackground = this.InitAndAdd<View>();
            _topBorder = this.InitAndAdd<View>();
            _topBorder.SetBackgroundColor(SharedThemeManager.LightTheme.Divider.ToDroidColor());

            _title = this.InitAndAdd<LabelControl>();
            _title.SetTextColor(Color.Black);
            _information = this.InitAndAdd<LabelControl>();
            _information.SetTextColor(Color.Black);

            _leftSignalsView = this.InitAndAdd<FinderProgress>();
            _rightSignalsView = this.InitAndAdd<FinderProgress>();

            // Layout params are set only after every child exists, and bindings are registered
            // last.
            SetupLayouts();
            SetupBindings();
        }

        private void SetupLayouts()
        {
            _title.AddLinearLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                .AppendMargins(_marginLeftRight, _marginLeftRight, _marginLeftRight, 0);
            _information.AddLinearLayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                .AppendMargins(_marginLeftRight, 0, _marginLeftRight, 0);

            // Each row starts at half the signal area (47dp) with 25dp side margins. The left row
            // gets the 11dp gap above and the right row gets the gap below, so the pair is framed
            // as one block.
            _leftSignalsView.AddLinearLayoutParams(ViewGroup.LayoutParams.MatchParent, _signalsHeight / 2).AppendMargins(_signalsMargin, _marginLeftRight, _signalsMargin, 0).AppendGravity(GravityFlags.CenterVertical);
            _rightSignalsView.AddLinearLayoutParams(ViewGroup.LayoutParams.MatchParent, _signalsHeight / 2).AppendMargins(_signalsMargin, 0, _signalsMargin, _marginLeftRight).AppendGravity(GravityFlags.CenterVertical);

            _topBorder.AddLinearLayoutParams(ViewGroup.LayoutParams.MatchParent, _borderHeight);
            _informationBackground.AddLinearLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        }

        private void SetupBindings()
        {
            // DelayBind defers building the binding set until a data context is available, so the
            // views already exist before any view-model value reaches them.
            this.DelayBind(() => 
            {
                var set = this.CreateBindingSet<FinderBottomView, RSSIViewModel>();
                set.Bind(_title).To(vm => vm.Header);
                set.Bind(_information).To(vm => vm.SubHeader);

                set.Bind(_leftSignalsView).For(v => v.Title).To(vm => vm.LeftRSSILabel);
                set.Bind(_leftSignalsView).For(v => v.ProgressBarColor).To(vm => vm.LeftProgressBarTintColor);
                // The view model's double level passes through DoubleProgressToIntValueConverter
                // before it becomes the progress value.
                set.Bind(_leftSignalsView).For(v => v.ProgressBarValue).To(vm => vm.LeftRSSILevelValue).WithConversion(new DoubleProgressToIntValueConverter());
                // Visibility is bound by property name, and OnMeasure and OnLayout adjust the
                // other row when this one becomes Gone.
                set.Bind(_leftSignalsView).For("Visible").To(vm => vm.IsLeftRSSVisible);

                set.Bind(_rightSignalsView).For(v => v.Title).To(vm => vm.RightRSSILabel);
                set.Bind(_rightSignalsView).For(v => v.ProgressBarColor).To(vm => vm.RightProgressBarTintColor);
                set.Bind(_rightSignalsView).For(v => v.ProgressBarValue).To(vm => vm.RightRSSILevelValue).WithConversion(new DoubleProgressToIntValueConverter());
                set.Bind(_rightSignalsView).For("Visible").To(vm => vm.IsRightRSSVisible);

                set.Bind(this).For(v => v.HeaderBackgroundColor).To(vm => vm.HeaderBackgroundColor);
                set.Apply();
            });
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // This part needed to dynamically depend on elemnts visibility. If one element is not visible - expand other one without magic values, 
            // despite of theirs current position which can be fixed in code.
            var leftParams = _leftSignalsView.LayoutParameters;
            var rightParams = _rightSignalsView.LayoutParameters;
            // The layout params are changed in place before base.OnMeasure, so the LinearLayout
            // measures the rows with the new heights. If both rows are Gone, only the right row's
            // height changes, and a Gone row takes no space anyway.
            if (_leftSignalsView.Visibility == ViewStates.Gone)
                rightParams.Height = _signalsHeight;
            else if (_rightSignalsView.Visibility == ViewStates.Gone)
                leftParams.Height = _signalsHeight;
            else
            {
                leftParams.Height = _signalsHeight / 2;
                rightParams.Height = _signalsHeight / 2;
            }

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // base.OnLayout has already stacked all the children. The border and background are
            // then placed over the top of the panel from y 0, and the background reaches down to
            // the subtitle's bottom so it sits behind both labels.
            _topBorder.Layout(0, 0, this.MeasuredWidth, _topBorder.MeasuredHeight);
            _informationBackground.Layout(0, 0, this.MeasuredWidth, _information.Bottom);

            // For the case, when one of the elements become invisible - resising another one with the center align.
            if (_leftSignalsView.Visibility == ViewStates.Gone)
            {
                // The lone row keeps its bottom edge, and its top moves down to half its height
                // plus a quarter of the signal area above that edge. For a 188 px row ending at
                // 400, top becomes 400 - 94 - 47 = 259, so the row is 141 px tall. Its horizontal
                // edges repeat the 25dp margins.
                var height = _rightSignalsView.Bottom - _rightSignalsView.Top;
                var newTop = _rightSignalsView.Bottom - height / 2 - _signalsHeight / 4;
                _rightSignalsView.Layout(_signalsMargin, newTop, this.MeasuredWidth - _signalsMargin, _rightSignalsView.Bottom);
            }
            else if (_rightSignalsView.Visibility == ViewStates.Gone)
            {
                var height = _leftSignalsView.Bottom - _leftSignalsView.Top;
                var newTop = _leftSignalsView.Bottom - height / 2 - _signalsHeight / 4;
                _leftSignalsView.Layout(_signalsMargin, newTop, this.MeasuredWidth - _signalsMargin, _leftSignalsView.Bottom);
            }
        }

        #region Bindable Properties

        public Color HeaderBackgroundColor
        {
            get => Color.AliceBlue;
            // Setting the colour paints the background view that OnLayout stretches behind the
            // title and subtitle; this is the target of the HeaderBackgroundColor binding.
            set => _informationBackground.SetBackgroundColor(value);
        }

        #endregion

    }
}

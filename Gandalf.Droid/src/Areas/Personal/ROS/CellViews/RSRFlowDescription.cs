/*
 * Draws a vertical three-step flow on its own canvas. It shows three circle icons with text
 * labels, on the left, right and left in turn, with an image icon between each pair, and dashed
 * lines join them. Initialize builds the eight child views, converts the dp spacings to pixels and
 * sets up the line paint; BindView then waits for a data context before binding a
 * FlowDescriptionViewModel through MvvmCross. OnMeasure adds up the spacings and row heights, and
 * OnLayout stacks the rows, placing each below the Bottom of the view laid out before it. OnDraw
 * routes the connectors from the laid-out bounds, so it relies on layout having run, and it reads
 * LineColor, which binding writes.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.ROS.RSR;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    /// <summary>
    /// Implements IMvxBindingContextOwner so that the MvvmCross extensions CreateBindingSet and
    /// DelayBind can target this view through its BindingContext property.
    /// </summary>
    public class RSRFlowDescription : ViewGroup, IMvxBindingContextOwner
    {
        /// <summary>
        /// Children in flow order: left step icon and label, connector image, right-aligned step
        /// icon and label, connector image, and the final left step icon and label.
        /// </summary>
        private CircleIcon DefineIcon;
        private Shared.ViewControls.LabelControl DefineText;
        private Shared.ViewControls.ImageControl SendIcon;
        private CircleIcon HearingCareIcon;
        private Shared.ViewControls.LabelControl HearingCareText;
        private Shared.ViewControls.ImageControl ReceiveIcon;
        private CircleIcon InstallIcon;
        private Shared.ViewControls.LabelControl InstallText;

        /// <summary>
        /// Pixel values converted from dp in Initialize; _leftRightMargin serves both as the
        /// horizontal inset and as the top and bottom padding.
        /// </summary>
        private int _leftRightMargin;
        private int _labelMargin;
        private int _leftVerticalSpace;
        private int _rightVerticalSpace;

        /// <summary>
        /// Both are reused on every draw, and LinePath collects the segments that
        /// ConnectViewsWithLine appends.
        /// </summary>
        readonly Paint LinePaint = new Paint();
        readonly Path LinePath = new Path();

        /// <summary>
        /// Every constructor overload, whether called from code or from XML inflation, ends in
        /// Initialize, so the child views exist before any measure pass.
        /// </summary>
        public RSRFlowDescription(Context context) : base(context)
        {
            Initialize();
        }

        public RSRFlowDescription(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public RSRFlowDescription(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // ApplyDimension with Dip scales by display density, so at a density of 2.0 the 20 dp
            // margin becomes 40 px; the int cast drops any fraction.
            _leftRightMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 20, Context.Resources.DisplayMetrics);
            _leftVerticalSpace = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 12, Context.Resources.DisplayMetrics);
            _rightVerticalSpace = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 35, Context.Resources.DisplayMetrics);
            _labelMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 15, Context.Resources.DisplayMetrics);

            DefineIcon = new CircleIcon(Context);
            AddView(DefineIcon);

            DefineText = new Shared.ViewControls.LabelControl(Context);
            // Left padding opens a gap between the icon and this label, which is laid out flush
            // against the icon's right edge.
            DefineText.SetPadding(_labelMargin, 0, 0, 0);
            AddView(DefineText);

            SendIcon = new Shared.ViewControls.ImageControl(Context);
            AddView(SendIcon);

            HearingCareIcon = new CircleIcon(Context);
            AddView(HearingCareIcon);

            HearingCareText = new Shared.ViewControls.LabelControl(Context);
            // Right padding, because this label sits to the left of its right-aligned icon and
            // ends exactly at icon.Left.
            HearingCareText.SetPadding(0, 0, _labelMargin, 0);
            AddView(HearingCareText);

            ReceiveIcon = new Shared.ViewControls.ImageControl(Context);
            AddView(ReceiveIcon);

            InstallIcon = new CircleIcon(Context);
            AddView(InstallIcon);

            InstallText = new Shared.ViewControls.LabelControl(Context);
            InstallText.SetPadding(_labelMargin, 0, 0, 0);

            AddView(InstallText);

            // Red is only an initial value; DrawFlowLines replaces it with LineColor on every
            // draw.
            LinePaint.Color = Color.Red;
            LinePaint.SetStyle(Paint.Style.Stroke);
            LinePaint.StrokeWidth = 6; ;
            // The dash pattern is 3 px on and 10 px off. Round caps extend each dash by half the
            // stroke width at both ends, leaving gaps of about 4 px.
            LinePaint.SetPathEffect(new DashPathEffect(new float[] { 3, 10 }, 0));
            LinePaint.AntiAlias = true;
            LinePaint.StrokeJoin = Paint.Join.Round;
            LinePaint.StrokeCap = Paint.Cap.Round;

            BindView();
            // ViewGroup skips OnDraw by default; clearing this flag lets OnDraw paint the
            // connecting lines.
            SetWillNotDraw(false);
        }

        private void BindView()
        {
            // The hosting Context must implement IMvxLayoutInflaterHolder, or this cast throws
            // InvalidCastException.
            var bindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context, null);
            this.BindingContext = bindingContext;

            // The bindings wait until the binding context receives a data context, and only then
            // is the set built against FlowDescriptionViewModel.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<RSRFlowDescription, FlowDescriptionViewModel>();
                set.Bind(this).For("BackgroundColor").To(vm => vm.BackgroundColor);
                // The same tint drives both the connector color and the three CircleIcons, so the
                // circles and lines match.
                set.Bind(this).For(v => v.LineColor).To(vm => vm.GraphicsTintColor);

                set.Bind(DefineIcon).To(vm => vm.Step1Icon);
                set.Bind(DefineIcon).For(v => v.LineColor).To(vm => vm.GraphicsTintColor);
                set.Bind(DefineText).To(vm => vm.HelpText1);

                set.Bind(SendIcon).To(vm => vm.Step2Icon);
                set.Bind(HearingCareText).To(vm => vm.HelpText2);

                set.Bind(HearingCareIcon).To(vm => vm.Step3Icon);
                set.Bind(HearingCareIcon).For(v => v.LineColor).To(vm => vm.GraphicsTintColor);

                set.Bind(ReceiveIcon).To(vm => vm.Step4Icon);

                set.Bind(InstallIcon).To(vm => vm.Step5Icon);
                set.Bind(InstallIcon).For(v => v.LineColor).To(vm => vm.GraphicsTintColor);
                set.Bind(InstallText).To(vm => vm.HelpText3);



                set.Apply();
            });
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int height = MeasureSpec.GetSize(heightMeasureSpec);
            int width = MeasureSpec.GetSize(widthMeasureSpec);

            for (int i = 0; i < ChildCount; i++)
            {
                // Each child gets at most the full width and an unconstrained height. Labels are
                // measured again during layout against their narrower column, so the row heights
                // below use the full-width label measurement.
                GetChildAt(i).Measure(
                    MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost),
                    MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified)
                    );
            }

            // These spacings match OnLayout: top margin, then left space above SendIcon, right
            // space above and below the middle row, left space above InstallIcon, and bottom
            // margin. In dp that is 20+12+35+35+12+20 = 134 before content.
            int viewHeight = (_leftRightMargin + _leftVerticalSpace) +
                             _rightVerticalSpace +
                             _rightVerticalSpace +
                             _leftVerticalSpace +
                             (_leftRightMargin);


            // Each step row counts as tall as the larger of its icon and its label.
            viewHeight += Math.Max(DefineIcon.MeasuredHeight, DefineText.MeasuredHeight);
            viewHeight += Math.Max(HearingCareIcon.MeasuredHeight, HearingCareText.MeasuredHeight);
            viewHeight += Math.Max(InstallIcon.MeasuredHeight, InstallText.MeasuredHeight);
            viewHeight += SendIcon.MeasuredHeight + ReceiveIcon.MeasuredHeight;//Height of views that do not count to alignment

            SetMeasuredDimension(width, viewHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Rows are placed from the top down, each top taken from the Bottom of the view laid
            // out just before it, so reordering these calls changes every later position.
            LayoutIconLabel(DefineIcon, DefineText, _leftRightMargin);

            SendIcon.Layout(
                _leftRightMargin,
                _leftVerticalSpace + DefineIcon.Bottom,
                _leftRightMargin + SendIcon.MeasuredWidth,
                _leftVerticalSpace + DefineIcon.Bottom + SendIcon.MeasuredHeight);

            LayoutLabelIcon(HearingCareText, HearingCareIcon, _rightVerticalSpace + SendIcon.Bottom);

            ReceiveIcon.Layout(
                _leftRightMargin,
                _rightVerticalSpace + HearingCareIcon.Bottom,
                _leftRightMargin + ReceiveIcon.MeasuredWidth,
                _rightVerticalSpace + HearingCareIcon.Bottom + ReceiveIcon.MeasuredHeight);

            LayoutIconLabel(InstallIcon, InstallText, _leftVerticalSpace + ReceiveIcon.Bottom);
        }

        void LayoutIconLabel(View icon, View label, int top)
        {
            icon.Layout(_leftRightMargin, top, _leftRightMargin + icon.MeasuredWidth, top + icon.MeasuredHeight);

            // The label column runs from the icon's right edge to the right margin. For example,
            // width 400, margin 40 and icon 60 give 400-(40+60+40) = 260 px.
            int labelHMesure = MeasuredWidth - (_leftRightMargin + icon.MeasuredWidth + _leftRightMargin);
            label.Measure(
                MeasureSpec.MakeMeasureSpec(labelHMesure, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));

            // Centers the label on the icon's midpoint. A 60 px icon and a 20 px label give
            // offsets of 20 and 40 from the row top; a label taller than the icon gets a negative
            // offset and starts above top.
            int labelVTop = icon.MeasuredHeight / 2 - label.MeasuredHeight / 2;
            int labelVBottom = icon.MeasuredHeight / 2 + label.MeasuredHeight / 2;

            label.Layout(_leftRightMargin + icon.MeasuredWidth,
                top + labelVTop,
                MeasuredWidth - _leftRightMargin,
                top + labelVBottom);

        }

        void LayoutLabelIcon(View label, View icon, int top)
        {
            // The icon is right-aligned against the right margin, and the label takes the space
            // from the left margin up to icon.Left.
            icon.Layout(MeasuredWidth - (_leftRightMargin + icon.MeasuredWidth), top, MeasuredWidth - _leftRightMargin, top + icon.MeasuredHeight);

            label.Measure(
                MeasureSpec.MakeMeasureSpec(icon.Left - _leftRightMargin, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));

            var labelVTop = icon.MeasuredHeight / 2 - label.MeasuredHeight / 2;
            var labelVBottom = icon.MeasuredHeight / 2 + label.MeasuredHeight / 2;

            label.Layout(_leftRightMargin,
                top + labelVTop,
                icon.Left,
                top + labelVBottom);

        }

        /// <summary>
        /// Written by binding to GraphicsTintColor and read in DrawFlowLines.
        /// </summary>
        public GNColor LineColor { get; set; }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            DrawFlowLines(canvas);
        }

        void DrawFlowLines(Canvas canvas)
        {

            LinePaint.Color = LineColor.ToDroidColor();


            // The path is cleared only here, so each DrawPath call paints every segment added so
            // far, including the earlier connectors.
            LinePath.Rewind();
            ConnectViewsWithLine(DefineIcon, SendIcon);
            canvas.DrawPath(LinePath, LinePaint);

            ConnectViewsWithLine(SendIcon, HearingCareIcon);
            canvas.DrawPath(LinePath, LinePaint);

            ConnectViewsWithLine(HearingCareIcon, ReceiveIcon);
            canvas.DrawPath(LinePath, LinePaint);

            ConnectViewsWithLine(ReceiveIcon, InstallIcon);
            canvas.DrawPath(LinePath, LinePaint);
        }

        /// <summary>
        /// Chooses a route from the relative Left and Top of the two laid-out views; a pair
        /// matching none of the three cases adds nothing. In this layout Define→Send and
        /// Receive→Install are vertical, Send→HearingCare leaves from the right side, and
        /// HearingCare→Receive leaves from the bottom center.
        /// </summary>
        void ConnectViewsWithLine(View startView, View endView)
        {
            if (startView.Left == endView.Left && startView.Top < endView.Top)
            {
                //VERTICAL
                var xStart = startView.Left + startView.MeasuredWidth / 2;
                // Runs from the start's bottom to the end's top at the start's horizontal center.
                var yStart = startView.Bottom;
                var yEnd = endView.Top;

                LinePath.MoveTo(xStart, yStart);
                LinePath.LineTo(xStart, yEnd);
                return;
            }

            if (startView.Left < endView.Left && startView.Top < endView.Top)
            {
                //TAKE FROM RIGHT SIDE
                var xStart = startView.Right;
                // Starts at the start's right edge and vertical middle, runs across to above the
                // end view's center, then goes down to its top.
                var yStart = startView.Top + startView.MeasuredHeight / 2;

                var xHorizontalBetweenPointStar_End = endView.Left + endView.MeasuredWidth / 2;

                var yEnd = endView.Top;

                LinePath.MoveTo(xStart, yStart);
                LinePath.LineTo(xHorizontalBetweenPointStar_End, yStart);
                LinePath.LineTo(xHorizontalBetweenPointStar_End, yEnd);
                return;
            }

            if (startView.Left > endView.Left && startView.Top < endView.Top)
            {
                //TAKE FROM BOTTOM CENTER
                var xStart = startView.Left + startView.MeasuredWidth / 2;
                var yStart = startView.Bottom;

                var xEnd = endView.Right;
                // Drops from the start's bottom center to the end's vertical middle, then turns
                // left to the end's right edge.
                var yEnd = endView.Top + endView.MeasuredHeight / 2;

                LinePath.MoveTo(xStart, yStart);
                LinePath.LineTo(xStart, yEnd);
                LinePath.LineTo(xEnd, yEnd);
                return;
            }
        }


        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Bindings are cleared only on explicit disposal, before base disposal runs.
                BindingContext.ClearAllBindings();
            }

            base.Dispose(disposing);
        }

        [MvvmCross.Binding.Attributes.MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            // The value lives on BindingContext; assigning it is what runs the delayed bindings
            // from BindView.
            get => BindingContext.DataContext;

            set
            {
                BindingContext.DataContext = value;

            }
        }

        /// <summary>
        /// Direct cast: throws InvalidCastException if DataContext holds another type, and yields
        /// null when none is set.
        /// </summary>
        protected FlowDescriptionViewModel ViewModel => (FlowDescriptionViewModel)DataContext;
    }
}

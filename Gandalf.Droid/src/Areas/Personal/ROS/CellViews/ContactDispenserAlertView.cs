/*
 * Lays out a cell with a narrow alert bar and an icon side by side around the horizontal center,
 * with a title and then a message stacked below them. Spacing values are converted once in the
 * constructor. OnMeasure sizes the children and adds up their heights, and OnLayout then places
 * them from top to bottom. The title, message and icon get their content from the view model
 * through bindings, while the alert bar is not bound.
 */
using System;
using Android.Content;
using Android.Views;
using Gandalf.Droid.Areas.Connectivity;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ROS.RSR;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class ContactDispenserAlertView : ViewGroupBase<ContactDispenserAlertView, ContactDispenserAlertViewModel>
    {
        /// <summary>
        /// Spacing values are converted once with GetPxValue, and all the measure and layout math
        /// below works in these converted pixels.
        /// </summary>
        readonly int LeftRightMargin;
        readonly int TopBottomMargin;
        readonly int IconToTitleSpace;
        readonly int TitleToMessageSpace;
        readonly int DividerSpace;
        readonly int AlertViewWidth;

        readonly LabelControl Title;
        readonly LabelControl Message;
        readonly ImageControl Icon;
        readonly AlertAnimButton AlertView;

        public ContactDispenserAlertView(Context context) : base(context)
        {
            LeftRightMargin = Context.GetPxValue(15);
            TopBottomMargin = Context.GetPxValue(10);
            IconToTitleSpace = Context.GetPxValue(8);
            TitleToMessageSpace = Context.GetPxValue(4);
            DividerSpace = Context.GetPxValue(4);
            AlertViewWidth = Context.GetPxValue(5);

            Title = new LabelControl(Context);

            Message = new LabelControl(Context);

            Icon = new ImageControl(Context);

            AlertView = new AlertAnimButton(Context);

            Initialize();
        }

        void Initialize()
        {
            AddView(Title);

            AddView(Message);

            AddView(Icon);

            AddView(AlertView);

            AlertView.Stopable(false);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var height = MeasureSpec.GetSize(heightMeasureSpec);
            var width = MeasureSpec.GetSize(widthMeasureSpec);

            Icon.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));

            // The alert bar is forced to exactly AlertViewWidth wide and exactly as tall as the
            // icon, so the icon has to be measured before it.
            AlertView.Measure(MeasureSpec.MakeMeasureSpec(AlertViewWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(Icon.MeasuredHeight, MeasureSpecMode.Exactly));

            Title.Measure(MeasureSpec.MakeMeasureSpec(width - LeftRightMargin*2, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));

            Message.Measure(MeasureSpec.MakeMeasureSpec(width - LeftRightMargin*2, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));

            // Stacks the icon, title and message plus the margins around and between them; e.g.
            // icon 40, title 20, message 30, margins 10 each, and spaces 8 and 4 give
            // 40+20+30+20+8+4=122.
            Int32 heightTotal = Icon.MeasuredHeight+Title.MeasuredHeight+Message.MeasuredHeight+TopBottomMargin*2+IconToTitleSpace+TitleToMessageSpace;

            SetMeasuredDimension(width, heightTotal);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The icon starts DividerSpace right of center and the bar ends DividerSpace left of
            // it, leaving a 2×DividerSpace gap; e.g. width 300, DividerSpace 4 and bar 5 put the
            // bar at 141–146 and the icon at 154. The bar copies Icon.Top and Icon.Bottom, so the
            // icon must be laid out first.
            Icon.LayoutFromPosition(MeasuredWidth/2 + DividerSpace, TopBottomMargin);
            AlertView.Layout((MeasuredWidth/2 - (AlertView.MeasuredWidth + DividerSpace)), Icon.Top, MeasuredWidth/2 - DividerSpace, Icon.Bottom);

            Title.LayoutFromPosition(LeftRightMargin, Icon.Bottom + IconToTitleSpace);

            Message.LayoutFromPosition(LeftRightMargin, Title.Bottom + TitleToMessageSpace);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<ContactDispenserAlertView, ContactDispenserAlertViewModel> set)
        {
            set.Bind(Title).To(vm=>vm.Title);
            set.Bind(Message).To(vm=> vm.Message);
            set.Bind(Icon).To(vm => vm.Icon);
        }
    }
}

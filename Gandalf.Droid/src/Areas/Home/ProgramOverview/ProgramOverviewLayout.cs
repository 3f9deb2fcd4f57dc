/*
 * Builds the program overview screen in code. A background, header, section list and footer are
 * created and bound to the view model's Background, Header, Sections and Footer. Measuring gives
 * the header and footer the full width and their natural height, then gives the list exactly the
 * height left between them. Layout places the header at the top, the footer at the bottom and the
 * list in the gap, and the background spans the whole view. ProgramOverviewSectionsList is the
 * MvvmCross list that shows the sections.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Home.ProgramOverview
{
    public class ProgramOverviewLayout : ViewGroupBase<ProgramOverviewLayout, ProgramOverviewViewModel>
    {
        GNBackground _background;
        HeaderControl _headerControl;
        ProgramOverviewSectionsList _listView;
        FooterControl _footerControl;

        public ProgramOverviewLayout(Context context) : base(context)
        {
            Initialize();
        }

        public ProgramOverviewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ProgramOverviewLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            _background = this.InitAndAdd<GNBackground>();
            _headerControl = this.InitAndAdd<HeaderControl>();
            _listView = this.InitAndAdd<ProgramOverviewSectionsList>();
            _footerControl = this.InitAndAdd<FooterControl>();
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<ProgramOverviewLayout, ProgramOverviewViewModel> set)
        {
            set.Bind(_headerControl).To(vm => vm.Header);
            set.Bind(_background).To(vm => vm.Background);
            set.Bind(_footerControl).To(vm => vm.Footer);

            // Only the list binds a named property, ItemsSource; the other controls are bound
            // through their default binding target.
            set.Bind(_listView).For(v => v.ItemsSource).To(vm => vm.Sections);
        }

        /// <summary>
        /// The list height is whatever the header and footer leave: a height of 1920 with a 200 px
        /// header and a 150 px footer gives the list exactly 1570.
        /// </summary>
        protected override void OnMeasure(MeasureSpecContainer measureSpecContainer)
        {
            _headerControl.MeasureWithSpec(measureSpecContainer, MeasureSpecMode.Exactly, MeasureSpecMode.Unspecified);
            _footerControl.MeasureWithSpec(measureSpecContainer, MeasureSpecMode.Exactly, MeasureSpecMode.Unspecified);
            // The background is measured with exact height and unspecified width, but layout below
            // stretches it over the whole view anyway.
            _background.MeasureWithSpec(measureSpecContainer, MeasureSpecMode.Unspecified, MeasureSpecMode.Exactly);
            _listView.MeasureWithSpec(measureSpecContainer.Width,
                                        MeasureSpecMode.Exactly,
                                        (measureSpecContainer.Height - _headerControl.MeasuredHeight - _footerControl.MeasuredHeight),
                                        MeasureSpecMode.Exactly);
            // The view always takes the full size it was offered.
            SetMeasuredDimension(measureSpecContainer.Width, measureSpecContainer.Height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _headerControl.Layout(0, 0, MeasuredWidth, _headerControl.MeasuredHeight);
            _footerControl.Layout(0, MeasuredHeight - _footerControl.MeasuredHeight, MeasuredWidth, MeasuredHeight);
            // Uses the header's Bottom and the footer's Top, so those two must be laid out before
            // this line.
            _listView.Layout(0, _headerControl.Bottom, MeasuredWidth, _footerControl.Top);
            _background.Layout(0, 0, MeasuredWidth, MeasuredHeight);
        }

        /// <summary>
        /// Disposes the background, header and footer children before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _background.Dispose();
            _headerControl.Dispose();
            _footerControl.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// ListView for the overview sections that builds its own MvxAdapter from the hosting context;
    /// that context must implement IMvxLayoutInflaterHolder for the cast to succeed.
    /// </summary>
    public class ProgramOverviewSectionsList : MvvmCross.Binding.Droid.Views.MvxListView
    {
        public ProgramOverviewSectionsList(Context context) : base(context, (IAttributeSet)null, (MvvmCross.Binding.Droid.Views.IMvxAdapter)null)
        {
            Initialize();
        }

        void Initialize()
        {
            Adapter = new MvvmCross.Binding.Droid.Views.MvxAdapter(Context, new MvvmCross.Binding.Droid.BindingContext.MvxAndroidBindingContext(Context, (MvvmCross.Binding.Droid.Views.IMvxLayoutInflaterHolder)Context));
            // Gives a transparent overscroll footer and a 1 px divider coloured from the dark
            // theme; each row is inflated from ProgramOverviewSectionCell.
            OverscrollFooter = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
            ItemTemplateId = Resource.Layout.ProgramOverviewSectionCell;
            Divider = new Android.Graphics.Drawables.ColorDrawable(SharedThemeManager.DarkTheme.Divider.ToDroidColor());
            DividerHeight = 1;
        }
    }
}

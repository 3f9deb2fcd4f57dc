/*
 * Lays out one program-overview section as a header over a grid of program items, with vertical
 * padding applied when the view is constructed. After inflation it finds both child views and
 * gives the grid a column count from a resource. It then binds the header text, the grid's item
 * source, the item layout and the click command. If a data context already exists this happens at
 * once; otherwise the same setup waits in DelayBind until one is assigned.
 */
using Android.Content;
using Android.Content.Res;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf.Droid.Areas.Home.ProgramOverview
{
    [Android.Runtime.Register("ProgramOverviewSectionController")]
    public class ProgramOverviewSectionController : GNRelativeLayout<ProgramSectionViewModel>
    {
        public ProgramOverviewSectionController(Context context) : base(context)
        {
            // Each constructor calls Init, so the padding is the same however the view is created.
            Init(context);
        }

        public ProgramOverviewSectionController(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public ProgramOverviewSectionController(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context);
        }

        void Init(Context context)
        {
            // Set padding to device independent pixels
            var topPadding = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, context.Resources.DisplayMetrics);
            // ApplyDimension turns dp into pixels using screen density; at density 1.5 this gives
            // 15 and 30 px, and the int cast drops any fraction.
            var bottomPadding = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 20, context.Resources.DisplayMetrics);
            this.SetPadding(0, topPadding, 0, bottomPadding);
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();

            // Child views exist only once inflation finishes, so these lookups cannot move into
            // Init.
            var header = FindViewById<LabelControl>(Gandalf.Droid.Resource.Id.programOverview_section_header);
            var expGrid = FindViewById<MvxRecyclerView>(Gandalf.Droid.Resource.Id.programOverview_section_grid);
            // Read from resources, so qualified resource folders can give each device
            // configuration its own column count.
            var numColumns = this.Resources.GetInteger(Gandalf.Droid.Resource.Integer.programOverview_column_count);

            // A RecyclerView shows no items without a layout manager, so this is set before
            // ItemsSource is bound.
            expGrid.SetLayoutManager(new GridLayoutManager(Context, numColumns));

            if (DataContext != null)
            {
                var set = this.CreateBindingSet<ProgramOverviewSectionController, ProgramSectionViewModel>();
                set.Bind(header).To(s => s.Header);
                set.Bind(expGrid).For(v => v.ItemsSource).To(s => s.Programs);
                expGrid.ItemTemplateId = Gandalf.Droid.Resource.Layout.programOverview_section_item;
                // Assigned, not bound, so this takes the command present now; replacing it on the
                // view model later does not update the grid.
                expGrid.ItemClick = ViewModel.SelectProgramItemCommand;
                set.Apply();
            }
            else
            {
                this.DelayBind(() =>
                {
                    var set = this.CreateBindingSet<ProgramOverviewSectionController, ProgramSectionViewModel>();
                    // Binds the header to nested text and a test identifier, while the immediate
                    // branch binds the whole Header object.
                    set.Bind(header).For(t => t.Text).To(s => s.Header.Text.Text);
                    set.Bind(header).For(v => v.BindTestIdentifier()).To(s => s.Header.Text.UITestID);
                    set.Bind(expGrid).For(v => v.ItemsSource).To(s => s.Programs);
                    expGrid.ItemTemplateId = Gandalf.Droid.Resource.Layout.programOverview_section_item;
                    expGrid.ItemClick = ViewModel.SelectProgramItemCommand;

                    set.Apply();
                });
            }
        }
    }
}

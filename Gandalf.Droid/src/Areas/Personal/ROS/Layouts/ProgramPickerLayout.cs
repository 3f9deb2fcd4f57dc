/*
 * Builds a vertical picker of selectable program buttons once a view model is bound. It shows a
 * full-width button for the view model's AllPrograms entry, then lays out the Programs three to a
 * horizontal row, each button the same width. Every rebuild first removes and disposes the
 * existing children, so the layout holds only the current Programs. A short final row is padded
 * with empty Space views so its buttons keep the width of those in full rows.
 */
using System;
using System.Linq;

using Android.Content;
using Android.Views;
using Android.Widget;

using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ROS.RSR;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding.ExtensionMethods;

namespace Gandalf.Droid.Areas.Personal.ROS.Layouts
{
    public class ProgramPickerLayout : BindableLinearLayout<ProgramPickerViewModel>
    {
        readonly int LeftMargin;
        readonly int ElementMargin;

        public ProgramPickerLayout(Context context) : base(context)
        {
            LeftMargin = Context.GetPxValue(15);
            ElementMargin = Context.GetPxValue(8);
            Orientation = Orientation.Vertical;

            BindView();
        }

        protected void BindView()
        {
            BindingContext = new MvxAndroidBindingContext(Context, Context as IMvxLayoutInflaterHolder);

            // DelayBind postpones AddViews until a DataContext is available, so the view model
            // exists when the buttons are created.
            this.DelayBind(AddViews);
        }

        void AddViews()
        {
            RemoveButtons();

            // With no view model or no Programs the layout stays empty after clearing; an empty
            // Programs sequence still produces the all-programs button.
            if (ViewModel == null || ViewModel.Programs == null)
                return;

            var allTypesButton = new SelectableView(Context);
            AddView(allTypesButton);
            // -1 and -2 are Android's MATCH_PARENT and WRAP_CONTENT, so the button spans the full
            // width and wraps its height.
            allTypesButton.AddLinearLayoutParams(-1, -2).AppendMargins(LeftMargin, ElementMargin, LeftMargin, 0);
            allTypesButton.DataContext = ViewModel.AllPrograms;

            // i is the column within the current row: 0 starts a new row and 1 is the middle. The
            // third position sets i to -1, so the increment at the end of the loop brings it back
            // to 0.
            var i = 0;
            LinearLayout horizontalView = null;
            for (var li = 0; li < ViewModel.Programs.Count(); ++li)
            {
                var programPickerElementViewModel = ViewModel.Programs.ElementAt(li);

                var selectableView = new SelectableView(Context);
                selectableView.DataContext = programPickerElementViewModel;

                if (i == 0)
                {
                    horizontalView = new LinearLayout(Context);
                    horizontalView.AddLinearLayoutParams(-1, -2).AppendMargins(0, ElementMargin, 0, 0);
                    AddView(horizontalView);
                    // Zero width with weight 1 splits the row equally; the outer buttons get
                    // LeftMargin on their outer side, and ElementMargin separates neighbours.
                    selectableView.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(LeftMargin, 0, ElementMargin, 0);
                }
                else if (i == 1)
                {
                    selectableView.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(0, 0, ElementMargin, 0);
                }
                else
                {
                    i = -1;
                    selectableView.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(0, 0, LeftMargin, 0);
                }

                horizontalView.AddView(selectableView);

                // i is -1 only when the last program completed a row, so only short rows are
                // padded. Example: with 4 programs the fourth sits alone at i = 0, which adds two
                // spaces.
                if (li + 1 == ViewModel.Programs.Count() && i != -1)
                {
                    FillRemaningWithSpaces(horizontalView, i);
                }

                // The last row, full or not, gets ElementMargin above and below.
                if (li + 1 == ViewModel.Programs.Count())
                {
                    (horizontalView.LayoutParameters as LinearLayout.LayoutParams).AppendMargins(0, ElementMargin, 0, ElementMargin);
                }

                i++;
            }
        }

        void FillRemaningWithSpaces(LinearLayout linearLayout, int row)
        {
            // Row 0 gives 2 spaces and row 1 gives one space, matching the empty slots in a
            // three-column row.
            var remaining = Math.Abs(2 - row);
            for (var r = 0; r < remaining; r++)
            {
                var space = new Space(Context);

                if (r == 0)
                {
                    space.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(0, 0, ElementMargin, 0);
                }
                else if (r == 1)
                {
                    space.AddLinearLayoutParams(0, -1, 1).AppendGravity(GravityFlags.CenterVertical).AppendMargins(0, 0, LeftMargin, 0);
                }

                linearLayout.AddView(space);
            }
        }

        void RemoveButtons()
        {
            // The count is read once because ChildCount shrinks with each removal. Index 0 is
            // always the one removed, since the remaining children shift down.
            var count = ChildCount;

            for (var i = 0; i < count; i++)
            {
                var view = GetChildAt(0);
                RemoveView(view);
                view.Dispose();
            }
        }
    }
}

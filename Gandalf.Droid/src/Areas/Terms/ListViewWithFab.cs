/*
 * A full-size frame that holds a bound list of page elements and a floating button in the bottom
 * end corner that scrolls the list down. Bindings copy the view model's IsScrollNecesarry and
 * IsScrollAtBottom into this view, and each setter recomputes the button's visibility. A
 * ConsentWebViewHelper, created when the bindings are prepared, becomes the list's scroll listener
 * and writes those two flags back to the same view model. This closes the loop from scroll events
 * to view model to button.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.V4.Content.Res;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Gandalf.Droid.Shared.ViewControls.Base;

namespace Gandalf.Droid.Areas.Terms
{
    public class ListViewWithFab : FrameLayoutBase<ListViewWithFab, PageViewModelBase>
    {
        private readonly MvxListView ListView;
        private readonly ImageView Fab;
        private bool _isScrollNecesarry;
        private bool _isScrollAtBottom;

        public ListViewWithFab(Context context) : base(context)
        {
            // -1 is MATCH_PARENT for both width and height, so the frame fills its parent.
            this.AddFrameLayoutParams(-1, -1);
            ListView = (MvxListView)RosListHelper.GenerateListView(context, (IMvxAndroidBindingContext)BindingContext, null, null);
            AddView(ListView);
            Fab = this.InitAndAdd<ImageView>(-1, null);
            var backgroundDrawable = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.fab_button, null);
            var backgroundPressedDrawable = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.fab_button_pressed, null);
            Fab.SetImageDrawable(StateListDrawableFactory.CreatePressedList(backgroundDrawable, backgroundPressedDrawable));
            Fab.Click += (sender, e) =>
            {
                // The button does nothing unless the list contains a web view.
                if (ListView.FindWebViewInList() != null) 
                {
                    // Asking for Int32.MaxValue pixels over 400 ms scrolls as far as the list
                    // allows, which stops at its end.
                    ListView.SmoothScrollBy(Int32.MaxValue, 400);
                }
            };
            SetupLayouts();
        }

        public bool IsScrollNecesarry
        {
            get { return _isScrollNecesarry; }
            set
            {
                _isScrollNecesarry = value;
                UpdateFabVisibility();
            }
        }
        public bool IsScrollAtBottom
        {
            get { return _isScrollAtBottom; }
            set
            {
                _isScrollAtBottom = value;
                UpdateFabVisibility();
            }
        }
        public ConsentWebViewHelper ConsentWebViewHelper { get; private set; }

        private void SetupLayouts()
        {
            ListView.AddFrameLayoutParams(-1, -1);
            var margins = Context.GetPxValue(16);
            // -2 is WRAP_CONTENT, so the button takes its image's size, and it gets the same
            // margin on all four sides.
            Fab.AddFrameLayoutParams(-2, -2)
               .AppendGravity(GravityFlags.Bottom | GravityFlags.End)
               .AppendMargins(margins, margins, margins, margins);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<ListViewWithFab, PageViewModelBase> set)
        {
            set.Bind(ListView)
                .For(v => v.ItemsSource)
                .To(vm => vm.PageElements);
            set.Bind()
                .For(v => v.IsScrollAtBottom)
                .To(vm => vm.IsScrollAtBottom);
            set.Bind()
                .For(v => v.IsScrollNecesarry)
                .To(vm => vm.IsScrollNecesarry);

            // The helper stores the view model this view has when the bindings are prepared, so it
            // writes the scroll flags to that instance.
            ConsentWebViewHelper = new ConsentWebViewHelper(ViewModel);
            ListView.SetOnScrollListener(ConsentWebViewHelper);
        }

        private void UpdateFabVisibility()
        {
            // While no view model is bound, the button's visibility is left as it is.
            if (ViewModel != null)
            {
                // For example, if scrolling is needed and the bottom is not reached, the button is
                // Visible. In every other case it is Invisible, which still keeps its space in the
                // layout.
                Fab.Visibility = IsScrollNecesarry && !IsScrollAtBottom ? ViewStates.Visible : ViewStates.Invisible;
            }
        }
    }
}

/*
 * Hosts sections as a LinearLayout whose children come from an ExpandCollapseAdapter, built from
 * the current binding context and the item template named in the XML attributes. Layout passes are
 * animated, and section views are unbound when they are removed.
 */
using Android.Content;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Areas.Home.Favorite;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.TalriVia.ExpandCollapse
{
    public class ExpandCollapseContainer : ExtendedMvxLinearLayout
    {
        public ExpandCollapseContainer(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var adapter = new ExpandCollapseAdapter(context, MvxAndroidBindingContextHelpers.Current());
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
            Adapter = adapter;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Starting a delayed transition before the layout pass makes size changes, such as a
            // section expanding, animate.
            TransitionManager.BeginDelayedTransition(this);

            base.OnLayout(changed, l, t, r, b);
        }

        public override void OnViewRemoved(View child)
        {
            base.OnViewRemoved(child);

            var sectionView = child as SectionView;

            if (sectionView != null)
            {
                // Clearing the data context and bindings stops a removed section from reacting to
                // its old view model.
                sectionView.DataContext = null;
                sectionView.ClearAllBindings();
            }
        }
    }
}

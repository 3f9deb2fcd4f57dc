/*
 * Adapts the menu's group view models to SectionListAdapter. Each MenuItemGroupViewModel in
 * ItemsSource is a section whose Items supply its rows, and switch rows lose the view holder's
 * click handlers.
 */
using System.Collections;
using Android.Support.V7.Widget;
using Android.Views;
using Gandalf.Droid.Shared.Adapters.SectionList;
using Gandalf.Droid.Shared.ViewControls.MenuList.Views;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Gandalf.Droid.Shared.ViewControls.MenuList
{
    public class MenuListAdapter : SectionListAdapter
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewHolder = base.OnCreateViewHolder(parent, viewType) as MvxRecyclerViewHolder;
            // Clearing Click and LongClick on switch rows keeps a tap on them from firing the
            // list's item click command.
            if(viewHolder.ItemView is MenuSwitchItemView)
            {
                viewHolder.Click = null;
                viewHolder.LongClick = null;
            }

            return viewHolder;
        }

        protected override int GetItemsCount(int itemPosition)
        {
            // Rows that are not groups, and groups with null Items, count as having no items.
            if (ItemsSource.ElementAt(itemPosition) is MenuItemGroupViewModel vm)
            {
                if (vm.Items is null)
                    return 0;

                return ((IEnumerable)vm.Items).Count();
            }

            return 0;
        }

        protected override object GetItemForSection(object headerViewModel, int itemPosition)
        {
            if (headerViewModel is MenuItemGroupViewModel vm)
            {
                if (vm.Items is null)
                    return 0;

                // Positions past the end are clamped to the last item, so position 7 in a
                // five-item group returns the item at index 4.
                if (itemPosition >= vm.Items.Count)
                    itemPosition = vm.Items.Count - 1;
                return ((IEnumerable)vm.Items).ElementAt(itemPosition);
            }

            return 0;
        }
    }
}

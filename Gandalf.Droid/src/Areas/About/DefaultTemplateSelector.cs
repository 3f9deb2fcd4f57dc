/*
 * Returns view type 0 for every item and always maps it to the cloud settings list item layout, so
 * the bound recycler list uses one layout for all items.
 */
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using Gandalf.Droid.Shared.Graphics;

namespace Gandalf.Droid.Areas.About
{
    class DefaultTemplateSelector : IMvxTemplateSelector
    {
        public int GetItemLayoutId(int fromViewType) => Resource.Layout.element_cloudsettings_list_item;

        public int GetItemViewType(object forItemObject) => 0;
    }
}

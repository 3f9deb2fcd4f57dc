/*
 * Extends the MvvmCross RecyclerView template selector with a check on whether a view type is a
 * header.
 */
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Gandalf.Droid.Shared.Adapters.SectionList
{
    public interface ISectionTemplateSelector : IMvxTemplateSelector
    {
        bool IsHeader(int fromViewType);
    }
}

/*
 * Flattens a list of sections into one RecyclerView list in which each non-empty section becomes a
 * header row followed by its item rows. ItemCount rebuilds a map from header positions to section
 * indexes, and binding and GetItem use that map to tell headers from items and to turn a flat
 * position into a section and an offset inside it. Subclasses supply the per-section item count
 * and the item lookup, and header rows are recognised through an ISectionTemplateSelector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Droid.Support.V7.RecyclerView;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace Gandalf.Droid.Shared.Adapters.SectionList
{
    public abstract class SectionListAdapter : MvxRecyclerAdapter
    {
        /// <summary>
        /// Key is the flat position of a header row, value is the index of its section in
        /// ItemsSource; only ItemCount fills it, so ItemCount must be read before binding or
        /// GetItem.
        /// </summary>
        readonly Dictionary<int, int> headerLocationMap = new Dictionary<int, int>();
        ISectionTemplateSelector _sectionTemplateSelector;

        protected abstract int GetItemsCount(int itemPosition);
        protected abstract object GetItemForSection(object headerViewModel, int itemPosition);

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewHolder = base.OnCreateViewHolder(parent, viewType);
            //Disable item click on Header
            if (SectionTemplateSelector != null && SectionTemplateSelector.IsHeader(viewType))
            {
                var mvxViewHolder = viewHolder as MvxRecyclerViewHolder;
                if (mvxViewHolder != null)
                {
                    mvxViewHolder.Click = null;
                    mvxViewHolder.LongClick = null;
                }
            }

            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (SectionTemplateSelector == null)
            {
                base.OnBindViewHolder(holder, position);
                return;
            }

            // A header holder at a known header position is bound to the section object itself
            // rather than to one of its items.
            if (SectionTemplateSelector.IsHeader(holder.ItemViewType) && headerLocationMap.ContainsKey(position))
            {
                ((IMvxRecyclerViewHolder)holder).DataContext = ItemsSource.ElementAt(headerLocationMap[position]);
                return;
            }

            // Yields [sectionIndex, indexInSection]; section counts 2, 0, 3 put headers at 0 and
            // 3, so position 5 maps to section 2, item 1.
            var itemIndexes = GetItemPosition(position);
            ((IMvxRecyclerViewHolder)holder).DataContext = GetItemForSection(ItemsSource.ElementAt(itemIndexes[0]), itemIndexes[1]);
        }

        public override object GetItem(int position)
        {
            if (headerLocationMap.ContainsKey(position))
                return base.GetItem(headerLocationMap[position]);

            var itemIndexes = GetItemPosition(position);
            return GetItemForSection(ItemsSource.ElementAt(itemIndexes[0]), itemIndexes[1]);
        }

        private int[] GetItemPosition(int itemPosition)
        {
            // Expects the header positions in ascending order, as ItemCount adds them, and keeps
            // the last one before itemPosition; with an empty map the lookup of key 0 throws
            // KeyNotFoundException.
            var headerIndex = 0;

            foreach (var indexPosition in headerLocationMap.Keys)
            {
                if (itemPosition <= indexPosition)
                    break;
                headerIndex = indexPosition;
            }

            var sectionIndex = headerLocationMap[headerIndex];
            // Subtracting one skips the header row itself, so position 4 under the header at 3 is
            // item 0.
            var itemPositionInSection = itemPosition - headerIndex - 1;

            return new[] { sectionIndex, itemPositionInSection };
        }

        int GetSectionsCount()
        {
            if (ItemsSource == null)
                return 0;

            return ItemsSource.Count();
        }

        public override int ItemCount
        {
            get
            {
                // Sections with no items get no header and take no rows, so counts 2, 0, 3 give 3
                // + 4 = 7 rows.
                var index = 0;
                headerLocationMap.Clear();
                for (var sectionIndex = 0; sectionIndex < GetSectionsCount(); sectionIndex++)
                {
                    var numberOfSectionItems = GetItemsCount(sectionIndex);
                    if (numberOfSectionItems > 0)
                    {
                        headerLocationMap.Add(index, sectionIndex);
                        index += numberOfSectionItems + 1;
                    }
                }

                return index;
            }
        }

        ISectionTemplateSelector SectionTemplateSelector
        {
            get
            {
                // The cast is cached once it is non-null, so a selector replaced later is not
                // picked up; without an ISectionTemplateSelector, binding falls back to the base
                // adapter.
                if (_sectionTemplateSelector == null)
                {
                    _sectionTemplateSelector = ItemTemplateSelector as ISectionTemplateSelector;
                }

                return _sectionTemplateSelector;
            }
        }
    }
}

/*
 * Maps item view models to layout ids for the menu list, using the layout id itself as the
 * RecyclerView view type. GetItemViewType picks the id, GetItemLayoutId hands it back unchanged,
 * and IsHeader compares it with the header id.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Gandalf.Droid.Shared.Adapters.SectionList;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Gandalf.Droid.Shared.ViewControls.MenuList
{
    public class MenuTemplateSelector : ISectionTemplateSelector, IMvxTemplateSelector
    {
        private readonly Dictionary<Type, int> TemplateMapper;
        private int _headerEnumType;

        public MenuTemplateSelector(Dictionary<Type, int> templateMapperList, int headerEnumType)
        {
            TemplateMapper = templateMapperList;
            _headerEnumType = headerEnumType;
        }

        public bool IsHeader(int fromViewType)
        {
            return fromViewType == _headerEnumType;
        }

        public int GetItemLayoutId(int fromViewType)
        {
            return fromViewType;
        }

        public int GetItemViewType(object forItemObject)
        {
            // Keys are tested in the dictionary's enumeration order, and the first match wins; an
            // item matching no key gets view type 0.
            foreach (var type in TemplateMapper.Keys)
            {
                if (type.IsInstanceOfType(forItemObject))
                {
                    return TemplateMapper[type];
                }
            }
            
            return 0;
        }
    }
}

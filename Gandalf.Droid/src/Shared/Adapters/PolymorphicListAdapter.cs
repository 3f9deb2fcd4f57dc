using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.Adapters
{
    /// <summary>
    /// ListView adapter that picks each item's layout by the item's exact runtime type. The view
    /// type is that type's index among the dictionary keys.
    /// </summary>
    public class PolymorphicListAdapter : MvxAdapter
    {
        IDictionary<Type, int> TemplateIdByType { get; set; }
        /// <summary>
        /// One view type per key; GetItemViewType must stay within 0 to this count minus 1.
        /// </summary>
        public override int ViewTypeCount => TemplateIdByType.Count;

        PolymorphicListAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
        }

        /// <summary>
        /// Requires a non-null, non-empty map; the constructor is private, so this is the only way
        /// in.
        /// </summary>
        public static PolymorphicListAdapter Create(Context context, IMvxAndroidBindingContext bindingContext, IDictionary<Type, int> templateIdByType)
        {
            if (templateIdByType == null)
            {
                throw new ArgumentNullException("templateIdByType");
            }

            if (!templateIdByType.Any())
            {
                throw new ArgumentException("Need at least one templateID and type");
            }

            return new PolymorphicListAdapter(context, bindingContext)
            {
                TemplateIdByType = templateIdByType
            };
        }

        /// <summary>
        /// Returns the view type which was created by ResourceId. This method needs to be overriden when a list view uses different item-views for different items
        /// </summary>
        /// <param name="position">The position of the item for which the view type is returned</param>
        /// <returns>The view type of the item under given position</returns>
        public override int GetItemViewType(int position)
        {
            var item = GetRawItem(position);
            // Matching is on exact type, so a subclass of a key yields -1. Indexes follow the
            // dictionary's key order.
            return TemplateIdByType.Keys.ToList().IndexOf(item.GetType());
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            // Ignores the templateId passed in and uses the item's mapped id; an unmapped type
            // throws KeyNotFoundException.
            templateId = TemplateIdByType[dataContext.GetType()];
            return base.GetBindableView(convertView, dataContext, parent, templateId);
        }
    }
}

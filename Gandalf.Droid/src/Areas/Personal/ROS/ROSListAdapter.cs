/*
 * Picks and builds a list row view for each item from a table that maps item types to view
 * classes. Create fills the table with built-in page element mappings, then adds the caller's
 * mappings for types that are not already present. For each row, GetItemViewType gives the index
 * Android uses to recycle rows. GetBindableView either rebinds a recycled row or creates the view
 * class that FindViewType maps. GetView then hands HTML message rows their parent list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Personal.RFT.CellViews;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Areas.Personal.RFU.CellViews;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS;
using Gandalf.ROS.Common;
using Gandalf.ROS.RSR;
using Gandalf.ROS.UpdatesAndRequests;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;

namespace Gandalf.Droid.Areas.Personal.ROS
{
    /// <summary>
    /// this adapter supports creating views on the fly depending on the type of data passed in.  
    /// the functionality is driven by specifying IDictionary of data type:VIEW TYPE
    /// where data type is the type of data that will be passed in
    /// and VIEW TYPE is the type of the view to create for it.  
    /// see FindViewType() method below
    /// </summary>
    public class ROSListAdapter : MvxAdapter
    {
        /// <summary>
        /// Keys are item types and values are view classes. The key count is also the number of
        /// view types reported to Android.
        /// </summary>
        private IDictionary<System.Type, System.Type> TemplateIdByType { get; set; }

        public override int ViewTypeCount => TemplateIdByType.Count;

        private ROSListAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
        }

        /// <summary>
        ///     Factory method which creates the adapter
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="bindingContext">Binding context.</param>
        /// <param name="templateIdByType">Dictionary mapping Item type to associated view type".</param>
        public static ROSListAdapter Create(Context context, IMvxAndroidBindingContext bindingContext,
            IDictionary<System.Type, System.Type> templateIdByType = null)
        {
            var adapter = new ROSListAdapter(context, bindingContext);

            // The built-in mappings go in first, so a caller's mapping for the same item type is
            // ignored and does not replace the built-in one.
            adapter.TemplateIdByType = CreateViewModelToViewDictionary();

            if (templateIdByType != null)
            {
                foreach (var mapping in templateIdByType)
                {
                    // key is data type
                    // value is view type
                    if (!adapter.TemplateIdByType.ContainsKey(mapping.Key))
                        // Filter out duplicates (keep existing definition)
                        adapter.TemplateIdByType.Add(mapping.Key, mapping.Value);
                }
            }

            return adapter;
        }

        public override int GetItemViewType(int position)
        {
            var item = GetRawItem(position);
            var type = item.GetType();
            // Only the item's exact runtime type is looked up here, and the result is its position
            // in the key sequence. For example, a YesNoPageElementViewModel item gets the index of
            // that key.
            return TemplateIdByType.Keys.ToList().IndexOf(type);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The base adapter creates or reuses the row through GetBindableView before the HTML
            // check.
            var view = base.GetView(position, convertView, parent);
            var messageView = view as HtmlMessageControl;
            if (messageView != null)
                messageView.SetParent(parent as ListView);
            return view;
        }

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            try
            {
                // Android hands back a recycled row of the same view type, so the existing view is
                // kept and only its data context is swapped for the new item.
                if (convertView != null)
                {
                    var bindableView = convertView as IMvxBindingContextOwner;
                    bindableView.BindingContext.DataContext = dataContext;
                    return convertView;
                }

                var newBindableView =
                    Activator.CreateInstance(FindViewType(dataContext), Context) as IMvxBindingContextOwner;

                newBindableView.BindingContext.DataContext = dataContext;
                return newBindableView as View;
            }
            catch (Exception ex)
            {
                MvxTrace.Warning("Exception thrown in {0}.{1} for {2}: {3} & ex: {4}.", GetType(),
                    MethodBase.GetCurrentMethod().Name, nameof(dataContext), dataContext.GetType(), ex.Message);
            }

            return new View(Context);
        }

        private System.Type FindViewType(object dataContext)
        {
            // Keys are tried in enumeration order, and the first match wins.
            for (int index = 0; index < TemplateIdByType.Keys.Count; index++)
            {
                var type = TemplateIdByType.Keys.ElementAt(index);

                // check if VM & View dictionary is inversed.
                if (type.IsInstanceOfType(typeof(MvxViewModel)))
                    MvxTrace.Warning(
                        $"key: {type} on index {index} is not a ViewModel! Maybe you have switched ViewModel & View placement in Dictionary?");

                // A key matches the item's exact type, its immediate base class only (not further
                // ancestors), or any interface the item implements. This is how rows for
                // IMultipleChoiceHeaderPageElementViewModel implementations are found.
                if (type == dataContext.GetType()
                    || type == dataContext.GetType().BaseType
                    || dataContext.GetType().GetInterfaces().Contains(type))
                {
                    return TemplateIdByType[type];
                }
            }

            MvxTrace.Warning("Couldn't find matching view for {0}: {1}. Returning null!", "dataContext", dataContext.GetType());

            return null;
        }

        /// <summary>
        /// maps ViewModel to View
        /// </summary>
        /// <returns>IDictionary<Type, Type></returns>
        private static IDictionary<System.Type, System.Type> CreateViewModelToViewDictionary()
        {
            // Interface keys such as IMultipleChoiceHeaderPageElementViewModel are matched only by
            // FindViewType's interface check and not by the exact-type lookup in GetItemViewType.
            return new Dictionary<System.Type, System.Type>
            {
                { typeof(MessagePageElementViewModel), typeof(MessageControl) },
                { typeof(ContactDispenserAlertViewModel), typeof(ContactDispenserAlertView) },
                { typeof(ChoicePageElementViewModel), typeof(ChoiceView) },
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof(ImagePageElementViewModel), typeof(RosImageView) },
                { typeof(IMultipleChoiceHeaderPageElementViewModel), typeof(MultipleHeaderChoiceView) },
                { typeof(LargeTextEntryPageElementViewModel), typeof(LargeTextEntryView) },
                { typeof(TextEntryPageElementViewModel), typeof(TextEntryView) },
                { typeof(YesNoPageElementViewModel), typeof(YesNoView) },
                { typeof(ReadyCheckPageElementViewModel), typeof(ReadyCheckView) },
                { typeof(ConnectionProgressViewModel), typeof(RfxConnectionProgressView) },
                { typeof(ReceivedPageElementViewModel), typeof(ReceivedPageElementView) },
                { typeof(UpdateAndRequestPageElementViewModel), typeof(Areas.Personal.RFT.Layouts.PackageLayout) },
                { typeof(ListItemPageElementViewModel), typeof(ListItemPageElementView) },
                { typeof(HtmlMessagePageElementViewModel), typeof(HtmlMessageControl) },
                { typeof(ParagraphPageElementViewModel), typeof(ParagraphPageElementView) },
                { typeof(NoUpdatesOrRequestsPageElementViewModel), typeof(NoUpdatesOrRequestsPageElementView) },
                { typeof(LoadingViewModel), typeof(LoadingView) },
                { typeof(AnimatedSpinnerPageElementViewModel), typeof(GNIndeterminateProgress) },
                { typeof(CardImagePageElementViewModel), typeof(CardImagePageElementCell) },
                { typeof(RebootAnimationPageElementViewModel), typeof(RebootAnimationPageElementCell) },
                { typeof(ExpandableInfoViewModel), typeof(ExpandableInfoView) },
                { typeof(ROSDetailsExceptionViewModel), typeof(ROSDetailsExceptionView) }
            };
        }
    }
}

// Stand-in for MvvmCross 5.1 (not served): a list view bound to a list of items.
using System;
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using MvvmCross.Binding.Attributes;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Shows ItemsSource through its MvxAdapter; a click on an item runs ItemClick with the item.
    /// </summary>
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs)
            : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter)
            : base(context, attrs)
        {
            if (adapter != null)
            {
                adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
                Adapter = adapter;
            }
            base.ItemClick += OnItemClick;
        }

        protected MvxListView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            // Unlike the library, whose setter gives a new adapter the old one's ItemsSource and
            // ItemTemplateId, this stub only replaces the adapter.
            set => base.Adapter = value;
        }

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }

        public new ICommand ItemClick { get; set; }

        private void OnItemClick(object sender, ItemClickEventArgs e)
        {
            // A null item still goes to CanExecute here, while the library's list view skips the
            // command for a null item.
            var item = Adapter?.GetRawItem(e.Position);
            if (ItemClick != null && ItemClick.CanExecute(item))
            {
                ItemClick.Execute(item);
            }
        }
    }

    public static class MvxAttributeHelpers
    {
        /// <summary>
        /// The layout's MvxItemTemplate attribute ("@layout/name" or a resource id); 0 without one.
        /// </summary>
        public static int ReadListItemTemplateId(Context context, IAttributeSet attrs)
        {
            if (attrs == null)
            {
                return 0;
            }
            for (var i = 0; i < attrs.AttributeCount; i++)
            {
                if (attrs.GetAttributeName(i) == "MvxItemTemplate")
                {
                    var value = attrs.GetAttributeValue(i);
                    if (int.TryParse(value?.TrimStart('@'), out var id))
                    {
                        return id;
                    }
                    var name = value?.Substring(value.LastIndexOf('/') + 1);
                    return context.Resources.GetIdentifier(name, "layout", context.PackageName);
                }
            }
            return 0;
        }
    }
}

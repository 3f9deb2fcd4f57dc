// Stand-in for MvvmCross 5.1 (not served): an adapter that makes a bound view per item of a list.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform.WeakSubscription;

namespace MvvmCross.Binding.Droid.Views
{
    public interface IMvxAdapter : IListAdapter
    {
        IEnumerable ItemsSource { get; set; }

        int ItemTemplateId { get; set; }

        object GetRawItem(int position);
    }

    public interface IMvxAdapterWithChangedEvent : IMvxAdapter
    {
        event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
    }

    /// <summary>
    /// Each item is shown by an MvxListItemView that inflates the item template with the item as
    /// data context (a view made before for the same template is reused with the new item). The
    /// data set changes when ItemsSource is replaced or, for an observable collection, changes.
    /// </summary>
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        private IEnumerable _itemsSource;
        private IDisposable _subscription;

        public MvxAdapter(Context context)
            : this(context, MvxAndroidBindingContextHelpers.Current())
        {
        }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            // Where no binding context is given or current, this stub makes a new one from the
            // context; the library's MvxAdapter throws an MvxException instead, since an adapter
            // there must be made while a binding context is current.
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, context as IMvxLayoutInflaterHolder);
        }

        protected MvxAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected Context Context { get; }

        protected IMvxAndroidBindingContext BindingContext { get; }

        private int _itemTemplateId;

        /// <summary>
        /// A new template shows the items again.
        /// </summary>
        public int ItemTemplateId
        {
            get => _itemTemplateId;
            set
            {
                if (_itemTemplateId == value)
                {
                    return;
                }
                _itemTemplateId = value;
                if (_itemsSource != null)
                {
                    NotifyDataSetChanged();
                }
            }
        }

        [MvxSetToNullAfterBinding]
        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set => SetItemsSource(value);
        }

        protected virtual void SetItemsSource(IEnumerable value)
        {
            if (ReferenceEquals(_itemsSource, value))
            {
                return;
            }
            _subscription?.Dispose();
            _subscription = null;
            _itemsSource = value;
            if (_itemsSource is INotifyCollectionChanged observable)
            {
                _subscription = observable.WeakSubscribe(OnItemsSourceCollectionChanged);
            }
            NotifyDataSetChanged();
        }

        protected virtual void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged(e);
        }

        public override void NotifyDataSetChanged()
        {
            NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged();
        }

        public override int Count => _itemsSource?.Cast<object>().Count() ?? 0;

        public virtual object GetRawItem(int position)
        {
            return _itemsSource?.Cast<object>().ElementAtOrDefault(position);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return new MvxJavaContainer(GetRawItem(position));
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return GetView(position, convertView, parent, ItemTemplateId);
        }

        protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            return GetBindableView(convertView, GetRawItem(position), parent, templateId);
        }

        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            // With no template this stub makes a bare TextView, while the library's adapter
            // inflates Android's simple list item layout through the binding context's layout
            // inflater.
            if (templateId == 0)
            {
                // No template: the item's text, as Android's simple list item shows it.
                var text = convertView as TextView ?? new TextView(Context);
                text.Text = dataContext?.ToString();
                return text;
            }
            if (convertView is MvxListItemView reused && reused.TemplateId == templateId)
            {
                reused.DataContext = dataContext;
                return reused;
            }
            return CreateBindableView(dataContext, parent, templateId);
        }

        protected virtual View CreateBindableView(object dataContext, ViewGroup parent, int templateId)
        {
            return new MvxListItemView(Context, BindingContext.LayoutInflaterHolder, dataContext, parent, templateId);
        }
    }

    /// <summary>
    /// An item handed to Android as a Java object.
    /// </summary>
    public class MvxJavaContainer : Java.Lang.Object
    {
        public MvxJavaContainer(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}

// Stand-in for MvvmCross 5.1 (not served): a recycler view bound to a list of items.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platform.WeakSubscription;

namespace MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int GetItemViewType(object forItemObject);

        int GetItemLayoutId(int fromViewType);
    }

    /// <summary>
    /// One layout for every item.
    /// </summary>
    public class MvxDefaultTemplateSelector : IMvxTemplateSelector
    {
        public int ItemTemplateId { get; set; }

        public int GetItemViewType(object forItemObject) => 0;

        public int GetItemLayoutId(int fromViewType) => ItemTemplateId;
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public interface IMvxRecyclerViewHolder : IMvxBindingContextOwner
    {
        object DataContext { get; set; }

        ICommand Click { get; set; }

        ICommand LongClick { get; set; }
    }

    /// <summary>
    /// Its binding context's data context is its item; a click (long click) on its view runs
    /// Click (LongClick) with the item.
    /// </summary>
    public class MvxRecyclerViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder, IMvxRecyclerViewHolder
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context)
            : base(itemView)
        {
            BindingContext = context;
            itemView.Click += (sender, e) => Run(Click);
            itemView.LongClick += (sender, e) => Run(LongClick);
        }

        protected MvxRecyclerViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public ICommand Click { get; set; }

        public ICommand LongClick { get; set; }

        private void Run(ICommand command)
        {
            var item = DataContext;
            if (command != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }
    }

    public interface IMvxRecyclerAdapter
    {
        IEnumerable ItemsSource { get; set; }

        IMvxTemplateSelector ItemTemplateSelector { get; set; }

        ICommand ItemClick { get; set; }

        ICommand ItemLongClick { get; set; }

        object GetItem(int position);
    }

    /// <summary>
    /// A view holder per item: the template the selector gives for the item's view type, inflated
    /// with a binding context of its own whose data context is the item.
    /// </summary>
    public class MvxRecyclerAdapter : Android.Support.V7.Widget.RecyclerView.Adapter, IMvxRecyclerAdapter
    {
        private IEnumerable _itemsSource;
        private IDisposable _subscription;

        public MvxRecyclerAdapter()
            : this(MvxAndroidBindingContextHelpers.Current())
        {
        }

        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext)
        {
            BindingContext = bindingContext;
        }

        protected MvxRecyclerAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected IMvxAndroidBindingContext BindingContext { get; }

        public IMvxTemplateSelector ItemTemplateSelector { get; set; } = new MvxDefaultTemplateSelector();

        public ICommand ItemClick { get; set; }

        public ICommand ItemLongClick { get; set; }

        [MvxSetToNullAfterBinding]
        public virtual IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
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
                NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged(e);
        }

        public virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            // This stub refreshes the whole list for every change, whatever its action.
            // MvvmCross's adapter notifies only the range that was added, removed, moved or
            // replaced, and refreshes everything only on a reset.
            NotifyDataSetChanged();
        }

        public override int ItemCount => _itemsSource?.Cast<object>().Count() ?? 0;

        public virtual object GetItem(int position) => _itemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override int GetItemViewType(int position) => ItemTemplateSelector.GetItemViewType(GetItem(position));

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext?.LayoutInflaterHolder);
            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext)
            {
                Click = ItemClick,
                LongClick = ItemLongClick,
            };
        }

        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
        {
            return bindingContext.BindingInflate(ItemTemplateSelector.GetItemLayoutId(viewType), parent, false);
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is IMvxRecyclerViewHolder bindable)
            {
                bindable.DataContext = GetItem(position);
            }
        }
    }

    /// <summary>
    /// Shows ItemsSource through its adapter; a new adapter takes over the items, templates and
    /// item click of the one before.
    /// </summary>
    public class MvxRecyclerView : Android.Support.V7.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs)
            : this(context, attrs, 0, new MvxRecyclerAdapter())
        {
        }

        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle, IMvxRecyclerAdapter adapter)
            : base(context, attrs, defStyle)
        {
            Adapter = adapter;
            ItemTemplateId = MvvmCross.Binding.Droid.Views.MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
        }

        protected MvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public new IMvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as IMvxRecyclerAdapter;
            set
            {
                var old = Adapter;
                if (old != null && value != null && !ReferenceEquals(old, value))
                {
                    value.ItemsSource = old.ItemsSource;
                    value.ItemTemplateSelector = old.ItemTemplateSelector;
                    value.ItemClick = old.ItemClick;
                    value.ItemLongClick = old.ItemLongClick;
                }
                SetAdapter(value as Adapter);
            }
        }

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
        {
            get => Adapter?.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => (Adapter?.ItemTemplateSelector as MvxDefaultTemplateSelector)?.ItemTemplateId ?? 0;
            set => Adapter.ItemTemplateSelector = new MvxDefaultTemplateSelector { ItemTemplateId = value };
        }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => Adapter?.ItemTemplateSelector;
            set => Adapter.ItemTemplateSelector = value;
        }

        public ICommand ItemClick
        {
            get => Adapter?.ItemClick;
            set => Adapter.ItemClick = value;
        }
    }
}

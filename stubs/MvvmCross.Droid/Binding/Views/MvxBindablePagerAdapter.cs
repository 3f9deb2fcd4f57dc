// Stand-in for MvvmCross 5.1 (not served): a view pager's pages, one bound view per item of a list.
using System;
using System.Collections;
using System.Collections.Specialized;
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Platform.WeakSubscription;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// Each page is an MvxListItemView of the item template bound to its item; a change of
    /// ItemsSource (or of an observable ItemsSource) makes the pages again.
    /// </summary>
    public class MvxBindablePagerAdapter : PagerAdapter
    {
        protected ViewGroup _parent;
        protected IEnumerable _itemsSource;
        protected IDisposable _subscription;

        public MvxBindablePagerAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, context as IMvxLayoutInflaterHolder);
        }

        protected Context Context { get; }

        protected IMvxAndroidBindingContext BindingContext { get; }

        public int ItemTemplateId { get; set; }

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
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
            NotifyDataSetChanged();
        }

        public override int Count => _itemsSource?.Count() ?? 0;

        public object GetRawItem(int position) => _itemsSource?.ElementAt(position);

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => view == @object;

        /// <summary>
        /// Every page is made again when the data change.
        /// </summary>
        public override int GetItemPosition(Java.Lang.Object @object) => PositionNone;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            _parent = container;
            var view = GetView(position, null, container, ItemTemplateId);
            container.AddView(view);
            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var view = (View)@object;
            container.RemoveView(view);
            view.Dispose();
        }

        /// <summary>
        /// The page shown: the one the pager last made its primary item.
        /// </summary>
        public View SelectedView { get; private set; }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            base.SetPrimaryItem(container, position, @object);
            SelectedView = @object as View;
        }

        protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            return new MvxListItemView(Context, BindingContext.LayoutInflaterHolder, GetRawItem(position), parent, templateId);
        }

        /// <summary>
        /// Shows another item in a page made before.
        /// </summary>
        protected void BindBindableView(object dataContext, MvxListItemView view)
        {
            view.DataContext = dataContext;
        }
    }
}

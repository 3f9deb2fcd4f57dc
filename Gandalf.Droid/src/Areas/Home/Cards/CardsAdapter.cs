/*
 * Debounces changes to the pager's item source and rebinds recycled card views. The first source
 * is applied at once. Each later source is stored and applied on the main thread in a posted
 * callback, which uses only the latest value and then restores the pager's requested card.
 * UpdateItemsSourceAndNotify swaps the source, moves the weak collection-changed subscription to
 * it and notifies the pager. GetView reuses a view from RecycledView when it can, and Dispose
 * releases whatever remains there.
 */
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.WeakSubscription;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.TalriVia.ViewPager;

namespace Gandalf.Droid.Areas.Home.Cards
{
    public class CardsAdapter : MvxBindablePagerAdapter
    {
        /// <summary>
        /// Set on each deferred assignment and cleared by the first posted callback to run, so
        /// later callbacks queued in the same burst do nothing.
        /// </summary>
        bool dataSetChanged;
        Handler handler;
        /// <summary>
        /// Latest source passed in; the posted callback reads this field rather than its own
        /// captured value.
        /// </summary>
        IEnumerable toSet;
        private bool isFirstTime = true;

        readonly List<MvxListItemView> RecycledView;

        public CardsAdapter(Context context) :
            this(context, MvxAndroidBindingContextHelpers.Current())
        { }

        public CardsAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
            RecycledView = new List<MvxListItemView>();
        }

        protected override void SetItemsSource(IEnumerable value)
        {
            toSet = value;
            // The first source is applied synchronously, so the pager has items before any posted
            // callback runs.
            if (isFirstTime)
            {
                isFirstTime = false;
                UpdateItemsSourceAndNotify(value);
                return;

            }

            if (handler == null)
            {
                handler = new Handler(Looper.MainLooper);
            }
            dataSetChanged = true;
            // Three quick assignments post three callbacks: the first applies the third value, and
            // the other two find dataSetChanged false and skip.
            handler.Post(() =>
            {
                if (dataSetChanged)
                {
                    value = toSet;
                    UpdateItemsSourceAndNotify(value);
                    // After the swap, the selected card is moved back to RequestedCardIndex when
                    // the parent pager's selection differs from it.
                    if (_parent is CardsViewPager _parentPager && _parentPager.SelectedCard != _parentPager.RequestedCardIndex)
                    {
                        _parentPager.SelectedCard = _parentPager.RequestedCardIndex;
                    }
                }
                dataSetChanged = false;
            });
        }


        private void UpdateItemsSourceAndNotify(IEnumerable value)
        {
            // Same instance: no resubscription and no NotifyDataSetChanged.
            if (ReferenceEquals(_itemsSource, value))
                return;

            // The old subscription is dropped first, so changes in the previous collection no
            // longer reach this adapter.
            if (_subscription != null) {
                _subscription.Dispose();
                _subscription = null;
            }
            _itemsSource = value;

            if (_itemsSource != null && !(_itemsSource is IList))
                MvxBindingTrace.Trace (MvxTraceLevel.Warning, "Binding to IEnumerable rather than IList - this can be inefficient, especially for large lists");

            if (_itemsSource is INotifyCollectionChanged newObservable)
            {
                _subscription = newObservable.WeakSubscribe(OnItemsSourceCollectionChanged);
            }

            NotifyDataSetChanged();
        }

        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            var itemInView = RecycledView.FirstOrDefault();
            // A recycled view whose content is still attached to a parent cannot be reused; every
            // recycled view is then disposed, the list is emptied, and the base adapter creates a
            // new view.
            if (itemInView != null && itemInView.Content.Parent != null)
            {
                itemInView = null;
                foreach (var view in RecycledView)
                {
                    view.Dispose();
                }
                RecycledView.Clear();
            }
            if (itemInView != null)
            {
                object dataContext = GetRawItem(position);
                // Removed before binding so the same view is not handed out twice.
                RecycledView.RemoveAt(0);

                BindBindableView(dataContext, itemInView);
                return itemInView.Content;
            }
            return base.GetView(position, convertView, parent, templateId);
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            // Only detaches the page from the pager; the view is not disposed or added to
            // RecycledView here.
            var myView = (View)objectValue;
            container.RemoveView(myView);
        }

        protected override void Dispose(bool disposing)
        {

            if (RecycledView != null)
            {
                // Iterates over a copy of the list.
                foreach (var view in RecycledView.ToList())
                {
                    view.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Lays out up to two card views side by side, with a thin divider between them, from an observable
 * collection of card view models. Setting CenterCards replaces a weak collection-changed
 * subscription. Each change binds the first two items as the cards' data contexts and requests
 * layout, after which OnMeasure and OnLayout split the width between one or two cards. Items after
 * the second are not shown. DataContext forwards to BindingContext, and that binding context is
 * cleared on dispose.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;
using System.Collections.Specialized;
using System.Linq;
using Gandalf.Droid.Areas.Home.Cards.SmartButtons;
using Gandalf.ViewModels.Home.Cards;
using System.Collections.ObjectModel;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Areas.Home.Cards.CardCenter
{
    public class CenterCardLayout : ViewGroup, IMvxBindingContextOwner
    {
        private CenterCardView _centerCard1;
        private CenterCardView _centerCard2;
        private View _cardBackground1;
        private View _cardBackground2;
        private View _divider;
        /// <summary>
        /// Pixel width for one density-independent pixel.
        /// </summary>
        private int _dividerWith;
        private ObservableCollection<CenterCardViewModel> centerCards = new ObservableCollection<CenterCardViewModel>();
        private MvxNotifyCollectionChangedEventSubscription centerCardsListener;

        public CenterCardLayout(Context context, View cardBackground1, View cardBackground2) : base(context)
        {
            _cardBackground1 = cardBackground1;
            _cardBackground2 = cardBackground2;
            // Both cards are added before the divider, so the divider is the last child and is
            // drawn over them.
            _centerCard1 = ViewGroupExtensions.InitAndAdd<CenterCardView>(this);
            _centerCard1.AddCardBackground(_cardBackground1);
            _centerCard2 = ViewGroupExtensions.InitAndAdd<CenterCardView>(this);
            _centerCard2.AddCardBackground(_cardBackground2);
            _dividerWith = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, Context.Resources.DisplayMetrics);
            var dividerColor = Color.White;
            // Alpha 0x33 makes the divider a faint translucent white.
            dividerColor.A = 0x33;
            _divider = ViewGroupExtensions.InitAndAdd<View>(this);
            _divider.SetBackgroundColor(dividerColor);
            // Lets the children draw beyond their own bounds.
            SetClipChildren(false);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var height = MeasureSpec.GetSize(heightMeasureSpec);
            var width = MeasureSpec.GetSize(widthMeasureSpec);
            // Until there is a collection, only this view's size is set and the children stay
            // unmeasured.
            if (ChildCount == 0 || CenterCards == null)
            {
                SetMeasuredDimension(width, height);
                return;
            }
            // Width is split by at most two cards. Example: width 1000 with 3 items gives 500
            // each, with 1 item gives 1000, and with 0 items gives 0.
            var cardWidth = CenterCards.Count() != 0 ? width / System.Math.Min(CenterCards.Count(), 2) : 0;
            _centerCard1.MeasureWithSpec(cardWidth, MeasureSpecMode.Exactly, height, MeasureSpecMode.Exactly);
            // The second card and the divider are measured only when two or more items exist.
            if (CenterCards.Count() > 1)
            {
                _centerCard2.MeasureWithSpec(cardWidth, MeasureSpecMode.Exactly, height, MeasureSpecMode.Exactly);
                _divider.Measure(MeasureSpec.MakeMeasureSpec(_dividerWith, MeasureSpecMode.Exactly),
                    MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            }
            SetMeasuredDimension(width, height);
            return;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (ChildCount > 0)
            {
                if (CenterCards != null)
                {
                    // Repeats the OnMeasure split, but uses the current Width rather than the spec
                    // width.
                    var cardWidth = CenterCards.Count() != 0 ? Width / System.Math.Min(CenterCards.Count(), 2) : 0;
                    if (CenterCards.Count() > 1)
                    {
                        _centerCard1.Layout(0, 0, cardWidth, b - t);
                        // The second card starts at the first card's right edge.
                        _centerCard2.Layout(_centerCard1.Right, 0, _centerCard1.Right + cardWidth, b - t);
                        _centerCard2.Visibility = ViewStates.Visible;
                        // The divider is centered on Width / 2 with integer halves. Example: Width
                        // 1000 and measured width 3 give 499 to 501.
                        _divider.Layout(Width / 2 - _divider.MeasuredWidth / 2, 0, Width / 2 + _divider.MeasuredWidth / 2, b - t);
                        return;
                    }
                    _centerCard1.Layout(0, 0, cardWidth, b - t);
                    _centerCard2.Visibility = ViewStates.Invisible;
                    // A zero rectangle hides the divider when there is only one card.
                    _divider.Layout(0, 0, 0, 0);
                }
                else
                {
                    // Without a collection, the first card takes the full width.
                    _centerCard1.Layout(0, 0, Width, b - t);
                    _centerCard2.Visibility = ViewStates.Invisible;
                    _divider.Layout(0, 0, 0, 0);
                }
            }
        }

        public ObservableCollection<CenterCardViewModel> CenterCards
        {
            get => centerCards;
            set
            {
                // Assigning the same instance again does not resubscribe.
                if (centerCards != value)
                {
                    if (centerCardsListener != null)
                    {
                        centerCardsListener.Dispose();
                        centerCardsListener = null;
                    }
                    centerCards = value;
                    if (value != null)
                    {
                        // The subscription is kept so it can be disposed when the collection is
                        // replaced.
                        centerCardsListener = value.WeakSubscribe(CenterCardCollectionChanged);
                    }
                    // Also runs for null, so the cards' data contexts are cleared.
                    UpdateCenterCards();
                }
            }
        }

        private void CenterCardCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCenterCards();
        }

        private void UpdateCenterCards()
        {
            if (centerCards != null && centerCards.Count > 0)
            {
                // Only the first two items are ever bound.
                _centerCard1.DataContext = centerCards[0];
                if (centerCards.Count > 1)
                {
                    _centerCard2.DataContext = centerCards[1];
                    _divider.Visibility = ViewStates.Visible;
                }
                else if (_centerCard2 != null)
                {
                    // Drops the second card's data and hides the divider when only one item
                    // remains.
                    _centerCard2.DataContext = null; _divider.Visibility = ViewStates.Invisible;
                }
            }
            else
            {
                _centerCard1.DataContext = null;
                _centerCard2.DataContext = null;
                _divider.Visibility = ViewStates.Invisible;
            }
            // Reruns measure and layout so the card count is taken from the new collection.
            RequestLayout();
        }

        /// <summary>
        /// Write-only; the same container goes to both cards.
        /// </summary>
        public SmartButtonsContainer SmartButtonsContainer
        {
            set
            {
                _centerCard1.SmartButtonsContainer = value;
                _centerCard2.SmartButtonsContainer = value;
            }
        }

        public IMvxBindingContext BindingContext { get; set; }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Requires BindingContext to be set by the time of disposal.
                BindingContext.ClearAllBindings();
            }

            base.Dispose(disposing);
        }
        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return this.BindingContext.DataContext; }
            set { this.BindingContext.DataContext = value; }
        }
    }
}

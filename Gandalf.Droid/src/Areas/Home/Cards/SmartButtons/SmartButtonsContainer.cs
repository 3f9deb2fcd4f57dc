/*
 * Lays out a horizontal row of SmartButtonItemView children, one per item in ItemsSource,
 * splitting the width evenly. Setting ItemsSource replaces a weak collection-changed subscription,
 * and any change to the collection rebuilds every button. Rebuilding first tears down the old
 * buttons, clearing their data context and background, and disposing them. It then creates new
 * buttons in order, assigning each a Left, Center or Right placement before its view model, so the
 * edge shading is known before the first draw.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Home;
using MvvmCross.Platform.WeakSubscription;

namespace Gandalf.Droid.Areas.Home.Cards.SmartButtons
{
    public class SmartButtonsContainer : LinearLayout
    {
        private ObservableCollection<SmartButtonViewModel> _itemsSource;
        private int _dividerWidth;
        /// <summary>
        /// Weak, so the collection does not keep this container alive; disposing it stops change
        /// notifications from the previous list.
        /// </summary>
        private MvxNotifyCollectionChangedEventSubscription _listSubscriber;

        public SmartButtonsContainer(Context context) : base(context)
        {
            Initialize();
        }

        public SmartButtonsContainer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SmartButtonsContainer(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // One dp in pixels, used as the gap left between buttons and above them.
            _dividerWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, Context.Resources.DisplayMetrics);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int height = MeasureSpec.GetSize(heightMeasureSpec);
            int width = MeasureSpec.GetSize(widthMeasureSpec);

            if (ChildCount > 0)
            {
                // Integer division leaves the remainder unused at the right; a width of 1081 with
                // 4 buttons gives 270 each and 1 spare pixel.
                int buttonWidth = width / ChildCount;
                for (int i = 0; i < ChildCount; i++)
                {
                    View button = GetChildAt(i);
                    button.Measure(MeasureSpec.MakeMeasureSpec(buttonWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
                }
            }

            SetMeasuredDimension(width, height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (ChildCount > 0)
            {
                // Children are measured again here with the current Width and Height before being
                // placed.
                int buttonWidth = Width / ChildCount;
                for (int i = 0; i < ChildCount; i++)
                {
                    View button = GetChildAt(i);
                    button.Measure(MeasureSpec.MakeMeasureSpec(buttonWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(Height, MeasureSpecMode.Exactly));
                    // Each button starts at buttonWidth × i and stops one divider short of its
                    // slot, and starts one divider below the top. With 270px slots and a 2px
                    // divider, button 1 spans x 270 to 538 and y 2 to Height.
                    button.Layout(buttonWidth * i, _dividerWidth, buttonWidth * i + buttonWidth - _dividerWidth, Height);
                }
            }
        }

        private void SetSmartButtonPlacement(SmartButtonItemView smartButton, int position)
        {
            // Position 0 wins, so a single button is placed Left, not Right.
            if (position == 0)
            {
                smartButton.PlacementEnum = SmartButtonItemView.Placement.Left;
            }
            else if (position + 1 == ItemsSource.Count)
            {
                smartButton.PlacementEnum = SmartButtonItemView.Placement.Right;
            }
            else
            {
                smartButton.PlacementEnum = SmartButtonItemView.Placement.Center;
            }
        }
        
        private void ConfigureBindingAndEvents(ObservableCollection<SmartButtonViewModel> buttonList)
        {
            if (_listSubscriber != null)
            {
                _listSubscriber.Dispose();
                _listSubscriber = null;
            }

            if (buttonList != null)
            {
                // Every change event, whatever its action, reaches OnButtonsCollectionChanged and
                // rebuilds the whole row.
                _listSubscriber = buttonList.WeakSubscribe(OnButtonsCollectionChanged);
            }

            BindButtonList();
        }
        
        private void OnButtonsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BindButtonList();
        }
        
        private void BindButtonList()
        {
            // Old buttons are removed even when the new source is null, leaving an empty row.
            RemoveButtons();

            if (ItemsSource == null)
            {
                return;
            }

            var buttonPosition = 0;
            foreach (SmartButtonViewModel smartButtonViewModel in ItemsSource)
            {
                var smartButton = new SmartButtonItemView(Context);
                AddView(smartButton);
                // Placement is set before the data context so it is already in place when the
                // button first draws.
                SetSmartButtonPlacement(smartButton, buttonPosition);
                smartButton.DataContext = smartButtonViewModel;

                buttonPosition++;
            }

        }

        private void RemoveButtons()
        {
            while (ChildCount > 0)
            {
                // The first child is taken each time because RemoveView shifts the remaining
                // children down.
                var buttonToRemove = GetChildAt(0);
                RemoveView(buttonToRemove);
                var smartButton = buttonToRemove as SmartButtonItemView;
                if (smartButton != null)
                {
                    // Clearing the data context before Dispose lets the button stop reacting to
                    // its old view model.
                    smartButton.DataContext = null;
                }
                // https://github.com/MvvmCross/MvvmCross/issues/2177
                buttonToRemove.Background = null;
                buttonToRemove.Dispose();
            }
        }

        public ObservableCollection<SmartButtonViewModel> ItemsSource
        {
            get { return _itemsSource; }
            // SetProperty is given ConfigureBindingAndEvents, which resubscribes to the new
            // collection and rebuilds the buttons.
            set { this.SetProperty(ref _itemsSource, value, ConfigureBindingAndEvents); }
        }
    }
}

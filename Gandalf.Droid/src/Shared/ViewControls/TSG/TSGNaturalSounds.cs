/*
 * Lays out a collection of button view models as a grid of TSGButton views, with the collection
 * and the column count bound from the view model. Setting either property, or any change inside
 * the bound collection, removes every child view and rebuilds the grid from scratch. The control
 * stacks horizontal row layouts vertically, and each row is filled left to right in collection
 * order. Clipping is turned off on the control and on each row, so buttons can draw outside their
 * bounds.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using Android.Support.Constraints;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;

using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.FineTuning;
using Gandalf.Droid.Extensions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System;


namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    [Register("TSGNaturalSounds")]
    public class TSGNaturalSounds :
        LinearLayoutBase<TSGNaturalSounds, TSGNaturalSoundsViewModel>
    {
        private ObservableCollection<TSGButtonViewModel> buttons;

        /// <summary>
        /// Kept so the subscription to the previous collection can be disposed when Buttons is
        /// replaced. The subscription is weak, so the collection does not keep this view alive.
        /// </summary>
        private MvvmCross.Platform.WeakSubscription.MvxNotifyCollectionChangedEventSubscription weakButtonCollectionListener;

        /// <summary>
        /// Starts at 3, and the setter never lets it fall below 3.
        /// </summary>
        private int columnCount = 3;

        public TSGNaturalSounds(Context context) : base(context)
        {
            Initialize();
        }
        public TSGNaturalSounds(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }
        public TSGNaturalSounds(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            Orientation = Orientation.Vertical;
            SetClipChildren(false);
        }


        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<TSGNaturalSounds, TSGNaturalSoundsViewModel> set)
        {
            set.Bind(this).For(v => v.Buttons)
                          .To(m => m.Buttons);

            set.Bind(this).For(v => v.ColumnCount)
                          .To(m => m.ColumnCount);
        }

        public ObservableCollection<TSGButtonViewModel> Buttons
        {
            get => buttons;
            set
            {
                // Assigning the same collection again does nothing. A new collection first drops
                // the old listener, so later changes to the old collection no longer rebuild this
                // view.
                if (buttons != value)
                {
                    weakButtonCollectionListener?.Dispose();
                    weakButtonCollectionListener = null;
                    buttons = value;
                    if (buttons != null)
                    {
                        weakButtonCollectionListener = buttons.WeakSubscribe(ButtonCollectionChanged);
                    }
                    CreateButtons();
                }
            }
        }

        public int ColumnCount
        {
            get => columnCount;
            set 
            {
                // Values below 3 are raised to 3, so 0 becomes 3 and the modulo in the layout loop
                // never divides by zero.
                value = Math.Max(3, value);
                if (columnCount != value)
                {
                    columnCount = value;
                    CreateButtons();
                }
            }
        }


        /// <summary>
        /// Every kind of change, whether add, remove, move or reset, rebuilds all buttons instead
        /// of updating only the affected ones.
        /// </summary>
        private void ButtonCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateButtons();
        }

        private void CreateButtons()
        {
            // Old rows are removed even when the collection is now null or empty, which leaves the
            // control blank.
            RemoveAllViews();

            if (buttons != null && buttons.Count > 0)
            {
                CreateAndPlaceButtons();
            }
        }


        private void CreateAndPlaceButtons()
        {
            SetClipChildren(false);
            Orientation = Orientation.Vertical;


            // Generate the LayoutParams to be used
            LinearLayout.LayoutParams mainLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            // Width 0 with weight 1 makes the buttons in a row split its width equally.
            LinearLayout.LayoutParams childLayoutParams = new LinearLayout.LayoutParams(0, LayoutParams.MatchParent);

            // Children have a margin of 4 on every side
            int _margin = Context.GetPxValue(4);
            childLayoutParams.SetMargins(_margin, _margin, _margin, _margin);


            childLayoutParams.Weight = 1f;
            mainLayoutParams.SetMargins(0, 0, 0, 0);

            TSGButton[] _buttons = new TSGButton[Buttons.Count];
            LinearLayout _parent = null;

            for (int i = 0; i < Buttons.Count; i++)
            {
                // A new row starts every columnCount items. For example, 7 buttons in 3 columns
                // give rows of 3, 3 and 1, and the lone button in the last row takes the full row
                // width.
                if (i % columnCount == 0)
                {
                    _parent = new LinearLayout(Context);
                    _parent.Orientation = Orientation.Horizontal;
                    _parent.SetClipChildren(false);

                    AddView(_parent, mainLayoutParams);
                }

                _buttons[i] = new TSGButton(Context);
                _parent.AddView(_buttons[i], childLayoutParams);
                // Buttons[i] is matched to the i-th created button, so the grid position follows
                // the collection order.
                _buttons[i].DataContext = Buttons[i];
            }
        }
    }
}

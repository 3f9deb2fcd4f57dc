/*
 * Builds a vertical container of amplitude buttons, one per TSGAmplitudeButtonViewModel in the
 * bound Buttons collection. The collection comes from TSGAmplitudeViewModel through
 * OnPrepareControl. A weak subscription rebuilds every button on each collection change, as does
 * replacing the collection or changing ColumnCount. Building clears all child views and then lays
 * the buttons side by side in a single horizontal row.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    [Android.Runtime.Register("TSGAmplitudeModulation")]
    public class TSGAmplitudeModulation : LinearLayoutBase<TSGAmplitudeModulation, TSGAmplitudeViewModel>
    {
        private ObservableCollection<TSGAmplitudeButtonViewModel> buttons;
        private MvxNotifyCollectionChangedEventSubscription weakButtonCollectionListener;

        private int columnCount = 4;

        /// <summary>
        /// The old weak subscription is disposed before the field changes, so changes to a
        /// collection no longer bound cannot trigger rebuilds. A null value clears all buttons.
        /// </summary>
        public ObservableCollection<TSGAmplitudeButtonViewModel> Buttons
        {
            get { return buttons; }
            set
            {
                if (buttons != value)
                {
                    if (weakButtonCollectionListener != null)
                    {
                        weakButtonCollectionListener.Dispose();
                        weakButtonCollectionListener = null;
                    }

                    buttons = value;

                    if (buttons != null)
                        weakButtonCollectionListener = buttons.WeakSubscribe(ButtonCollectionChanged);

                    CreateButtons();
                }
            }
        }

        /// <summary>
        /// Values below 3 are raised to 3. Only a real change after that clamp rebuilds the
        /// buttons.
        /// </summary>
        public int ColumnCount
        {
            get { return columnCount; }
            set
            {
                value = Math.Max(3, value);
                if (columnCount != value)
                {
                    columnCount = value;
                    CreateButtons();
                }
            }
        }

        public TSGAmplitudeModulation(Context context) : base(context)
        {
            Initialize();
        }

        public TSGAmplitudeModulation(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public TSGAmplitudeModulation(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            Orientation = Android.Widget.Orientation.Vertical;
            // Clipping is turned off here and on the row, so button content drawn beyond its own
            // bounds is not cut off.
            this.SetClipChildren(false);
        }

        protected override void OnPrepareControl(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<TSGAmplitudeModulation, TSGAmplitudeViewModel> set)
        {
            set.Bind().For(v => v.Buttons).To(m => m.Buttons);
        }

        private void ButtonCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateButtons();
        }

        private void CreateButtons()
        {
            // Rebuilding clears all existing views first, so every button instance is replaced and
            // none is kept or reused.
            this.RemoveAllViews();

            if (buttons != null && buttons.Count > 0)
            {
                CreateAndPlaceButtons();
            }
        }

        private void CreateAndPlaceButtons()
        {
            var row1 = new LinearLayout(Context);
            row1.SetClipChildren(false);
            row1.Orientation = Android.Widget.Orientation.Horizontal;

            // Each button gets width 0 with weight 1, so the row's width is shared equally. With
            // four buttons, each gets a quarter of the width left after its 4-unit margins on all
            // sides, converted by GetPxValue.
            var buttonInstances = new TSGButton[buttons.Count];
            for (int i = 0; i < buttons.Count; i++)
            {
                buttonInstances[i] = new TSGAmplitudeButton(Context);

                var lParams = new LinearLayout.LayoutParams(0, Android.Views.ViewGroup.LayoutParams.WrapContent);
                lParams.Weight = 1f;

                var p = Context.GetPxValue(4);
                lParams.SetMargins(p, p, p, p);

                row1.AddView(buttonInstances[i], lParams);

                // The DataContext is set after the button is added to the row, pairing each view
                // with the view model at the same index.
                buttonInstances[i].DataContext = buttons[i];
            }

            var containerLParams = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);

            this.AddView(row1, containerLParams);
        }
    }
}

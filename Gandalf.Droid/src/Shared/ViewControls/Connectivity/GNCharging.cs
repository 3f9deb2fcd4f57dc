/*
 * Shows battery state as a row of circles: the bindings set in OnPrepareControl push the dot
 * count, battery level and charging flag into the inner MultiCircleView. The level becomes a fill
 * percentage, and the charging flag turns pulsing on or off. Both setters pick the fill color
 * again, because the alert color depends on the charging flag and the view model's level.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Areas.Connectivity;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Shared.ViewControls.GraphicsControl;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.Connectivity
{
    [Register("GNCharging")]
    public class GNCharging : LinearLayoutBase<GNCharging, AnimatedChargingViewModel>
    {
        /// <summary>
        /// Filled from the view model in OnPrepareControl; until then both hold the default Color.
        /// </summary>
        private Color chargingColor;
        private Color alertColor;
        MultiCircleView _multiCircleView;

        #region Constructors

        public GNCharging(Context context) : base(context) { Initialize(); }

        public GNCharging(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }

        public GNCharging(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        void Initialize()
        {
            _multiCircleView = new MultiCircleView(Context);
            AddView(_multiCircleView);
        }
        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<GNCharging, AnimatedChargingViewModel> set)
        {
            chargingColor = ViewModel.ChargingColor.ToDroidColor(1f);
            alertColor = ViewModel.LowbatteryColor.ToDroidColor(1f);

            // The circle count follows the number of items in the view model's Dots collection.
            set.Bind(_multiCircleView).For(x => x.ItemCount).To(vm => vm.Dots.Count);
            set.Bind(this).For(x => x.BatteryLevelSetter).To(vm => vm.BatteryLevel);
            set.Bind(this).For(x => x.IsCharging).To(vm => vm.ShouldAnimate);
        }

        #endregion

        public bool IsCharging
        {
            get
            {
                return _multiCircleView.IsPulsing;
            }
            set
            {
                // IsPulsing must be set before GetFilledCollor runs, because that method reads it
                // back through the IsCharging getter.
                _multiCircleView.IsPulsing = value;
                _multiCircleView.FilledColor = GetFilledCollor();
            }
        }

        public BatteryLevel BatteryLevelSetter
        {
            get
            {
                return ViewModel.BatteryLevel;
            }
            set
            {
                // When the view model is missing or not connected the index is -1, so the
                // percentage comes out negative.
                var index = ViewModel?.IsConnected == true ? (int)value : -1;
                // maxIndex is the largest underlying value of BatteryLevel, whatever order the
                // members are declared in.
                var maxIndex = Enum.GetValues(typeof(BatteryLevel)).Cast<int>().OrderBy(a => a).Last();
                _multiCircleView.FilledColor = GetFilledCollor();
                // Integer math, e.g. index 2 with maxIndex 4 gives 100 * 2 / 4 = 50, and index -1
                // with maxIndex 4 gives -25.
                _multiCircleView.CurrentPrecentage = 100 * index / maxIndex;
            }
        }

        private Color GetFilledCollor()
        {
            // Uses the alert color only while not charging and at or below CriticalPerc25,
            // compared by the enums' underlying values; in every other case, including a null
            // ViewModel, it uses the charging color.
            if (!IsCharging && ViewModel != null && ViewModel.BatteryLevel <= BatteryLevel.CriticalPerc25)
            {
                return alertColor;
            }
            else
            {
                return chargingColor;
            }
        }
    }
}

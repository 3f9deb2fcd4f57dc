/*
 * A list row showing a page's ready check: a title followed by three icon-and-text rows built by
 * AddCheckRow. After the data context is set, all of them are bound to paths under
 * ReadyCheckPageElementViewModel.ReadyCheck. The rows are added in call order: Bluetooth first,
 * then the instruments' batteries, then the phone's battery. Each field pair must keep that order
 * to match its binding.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    /// <summary>
    /// The ready check of a page: its title on the title colour, then one row each for
    /// Bluetooth, the instruments' batteries and the phone's battery, each with its radio-button
    /// state icon before its text.
    /// </summary>
    public class ReadyCheckView : BindableLinearLayout
    {
        private LabelControl _title;
        private ImageControl _bluetoothIcon;
        private LabelControl _bluetoothText;
        private ImageControl _hiBatteryIcon;
        private LabelControl _hiBatteryText;
        private ImageControl _mobileBatteryIcon;
        private LabelControl _mobileBatteryText;

        public ReadyCheckView(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = Orientation.Vertical;
            this.AddLinearLayoutParams(MatchParent, WrapContent);
            this.SetROSLeftRightPadding();

            // Added first, so the title sits above the check rows.
            _title = this.InitAndAdd<LabelControl>();
            _title.AddLinearLayoutParams(MatchParent, WrapContent)
                  .AppendMargins(0, Context.GetPxValue(8), 0, Context.GetPxValue(8));
            (_bluetoothIcon, _bluetoothText) = AddCheckRow();
            (_hiBatteryIcon, _hiBatteryText) = AddCheckRow();
            (_mobileBatteryIcon, _mobileBatteryText) = AddCheckRow();

            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ReadyCheckView, ReadyCheckPageElementViewModel>();
                set.Bind(_title).To(vm => vm.ReadyCheck.Title);
                // Only the title takes the title colour; the check rows keep the view's own
                // background.
                set.Bind(_title).For("BackgroundColor").To(vm => vm.ReadyCheck.TitleBackgroundColor).WithConversion("DroidColorFromColor");
                // Each icon shows its check's state through the check's radio-button image model.
                set.Bind(_bluetoothIcon).To(vm => vm.ReadyCheck.BluetoothCheck.RadioButtonImageModel);
                set.Bind(_bluetoothText).To(vm => vm.ReadyCheck.BluetoothCheck.Text);
                set.Bind(_hiBatteryIcon).To(vm => vm.ReadyCheck.HIBatteryCheck.RadioButtonImageModel);
                set.Bind(_hiBatteryText).To(vm => vm.ReadyCheck.HIBatteryCheck.Text);
                set.Bind(_mobileBatteryIcon).To(vm => vm.ReadyCheck.MobileBatteryCheck.RadioButtonImageModel);
                set.Bind(_mobileBatteryText).To(vm => vm.ReadyCheck.MobileBatteryCheck.Text);
                set.Apply();
            });
        }

        (ImageControl, LabelControl) AddCheckRow()
        {
            // Each call appends a new horizontal row to this view and returns the row's two
            // controls for binding.
            var row = this.InitAndAdd<LinearLayout>();
            row.Orientation = Orientation.Horizontal;
            // Centres the icon and the text vertically against each other.
            row.SetGravity(GravityFlags.CenterVertical);
            row.AddLinearLayoutParams(MatchParent, WrapContent)
               .AppendMargins(0, Context.GetPxValue(4), 0, Context.GetPxValue(4));

            var icon = row.InitAndAdd<ImageControl>();
            icon.AddLinearLayoutParams(WrapContent, WrapContent);
            var text = row.InitAndAdd<LabelControl>();
            // The text sits 8 (converted by GetPxValue) after the icon and wraps its own width
            // rather than filling the row.
            text.AddLinearLayoutParams(WrapContent, WrapContent)
                .AppendMargins(Context.GetPxValue(8), 0, 0, 0);
            return (icon, text);
        }
    }
}

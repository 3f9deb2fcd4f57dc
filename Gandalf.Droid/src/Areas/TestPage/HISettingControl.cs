/*
 * Builds, entirely in code, one row of the test page's settings list: a centred name label with a
 * switch and a spinner on each side, both placed against the label. The setup runs from every
 * constructor; it creates the child views, adds them to the layout and defers the MvvmCross
 * bindings until a view model is available. On each side the switch and the spinner are both
 * driven by one flag. The spinner's Visible property takes the flag directly, and the switch's
 * Visibility takes it through the InvertedVisibility converter.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ViewModels.TestPage;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Areas.TestPage
{
    /// <summary>
    /// The registered Java name lets Android layout XML refer to this control by that name.
    /// </summary>
    [Register("gandalf.droid.areas.testpage.HISettingControl")]
    public class HISettingControl : GNRelativeLayout<HISettingItemViewModel>
    {
        public HISettingControl(Context context) : base(context)
        {
            Initialize(context);
        }

        /// <summary>
        /// The context and attribute-set constructors are the ones Android calls when inflating
        /// from XML. The one-argument form serves creation in code, and each form ends in the same
        /// Initialize call.
        /// </summary>
        public HISettingControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public HISettingControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        void Initialize(Context context)
        {
            // parameters
            var nameParameter = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // The label is centred, and every other child is positioned relative to the label's
            // id. That id must therefore be set on the TextView below, or the LeftOf and RightOf
            // rules have nothing to anchor to.
            nameParameter.AddRule(LayoutRules.CenterInParent);

            var leftToggleButtonParameter = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
            // The left switch and left spinner get identical rules, so they occupy the same spot.
            // Their bound visibility is meant to decide which of the two is seen.
            leftToggleButtonParameter.AddRule(LayoutRules.LeftOf, Resource.Id.testpage_setting_item_name);

            var leftMvxSpinnerParameter = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
            leftMvxSpinnerParameter.AddRule(LayoutRules.LeftOf, Resource.Id.testpage_setting_item_name);

            var rightToggleButtonParameter = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
            rightToggleButtonParameter.AddRule(LayoutRules.RightOf, Resource.Id.testpage_setting_item_name);

            var rightSpinnerParameter = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
            rightSpinnerParameter.AddRule(LayoutRules.RightOf, Resource.Id.testpage_setting_item_name);

            // views
            var name = new TextView(context) { LayoutParameters = nameParameter, Id = Resource.Id.testpage_setting_item_name };

            var leftToggleButton = new Switch(context) { LayoutParameters = leftToggleButtonParameter };
            // Passing null attributes creates the spinner with default styling.
            var leftMvxSpinner = new MvxSpinner(context, null) { LayoutParameters = leftMvxSpinnerParameter };

            var rightToggleButton = new Switch(context) { LayoutParameters = rightToggleButtonParameter };
            var rightSpinner = new MvxSpinner(context, null) { LayoutParameters = rightSpinnerParameter };

            // add subviews
            this.AddView(leftToggleButton);
            // Later children are drawn on top, so the order matters where the same-side switch and
            // spinner share a position.
            this.AddView(leftMvxSpinner);
            this.AddView(name);
            this.AddView(rightSpinner);
            this.AddView(rightToggleButton);

            // DelayBind postpones this block until the data context is set. Creating the binding
            // set earlier would bind against no view model.
            this.DelayBind(() =>
            {
                var bindingSet = this.CreateBindingSet<HISettingControl, HISettingItemViewModel>();

                bindingSet.Bind(leftToggleButton).For("Click").To(vm => vm.LeftButtonSelectCommand);
                bindingSet.Bind(leftToggleButton).For("Enabled").To(vm => vm.LeftButtonEnabled);
                // With no For, the binding targets the switch's default bound property for its
                // checked state.
                bindingSet.Bind(leftToggleButton).To(vm => vm.LeftButtonSelected);
                bindingSet.Bind(leftToggleButton).For("Visibility").To(vm => vm.HasOptionsLeft).WithConversion("InvertedVisibility");

                bindingSet.Bind(leftMvxSpinner).For("Visible").To(vm => vm.HasOptionsLeft);
                bindingSet.Bind(leftMvxSpinner).For(v => v.ItemsSource).To(vm => vm.LeftSideValues);
                bindingSet.Bind(leftMvxSpinner).For(v => v.SelectedItem).To(vm => vm.LeftSideValue);
                // The spinner selection both updates LeftSideValue through SelectedItem and fires
                // LeftSpinnerSelectCommand, so the view model sees the choice twice.
                bindingSet.Bind(leftMvxSpinner).For(v => v.HandleItemSelected).To(vm => vm.LeftSpinnerSelectCommand);
                bindingSet.Bind(name).To(vm => vm.Name);

                bindingSet.Bind(rightSpinner).For("Visible").To(vm => vm.HasOptionsRight);
                bindingSet.Bind(rightSpinner).For(mn => mn.ItemsSource).To(vm => vm.RightSideValues);
                bindingSet.Bind(rightSpinner).For(v => v.SelectedItem).To(vm => vm.RightSideValue);
                bindingSet.Bind(rightSpinner).For(v => v.HandleItemSelected).To(vm => vm.RightSpinnerSelectCommand);
                bindingSet.Bind(rightToggleButton).For("Click").To(vm => vm.RightButtonSelectCommand);
                bindingSet.Bind(rightToggleButton).For("Enabled").To(vm => vm.RightButtonEnabled);
                bindingSet.Bind(rightToggleButton).To(vm => vm.RightButtonSelected);
                bindingSet.Bind(rightToggleButton).For("Visibility").To(vm => vm.HasOptionsRight).WithConversion("InvertedVisibility");

                // Bindings declared in the set take effect only once Apply runs.
                bindingSet.Apply();
            });
        }
    }
}

/*
 * Builds, in code, a list item holding a switch and two text labels, and binds each of them to a
 * TestPageProgramViewModel. Each constructor calls Initialize, which creates the child views,
 * gives both labels one shared text colour list, adds the views in order, and defers the binding
 * set until the binding context is ready.
 */
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.ViewModels.TestPage;
using MvvmCross.Binding.BindingContext;
using Color = Android.Graphics.Color;

namespace Gandalf.Droid.Areas.TestPage
{
    public class ProgramItemControl: BindableLinearLayout<TestPageProgramViewModel>
    {
        public ProgramItemControl(Context context): base (context)
        {
            Initialize(context);
        }

        public ProgramItemControl(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public ProgramItemControl(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            Switch toggleButton = new Switch(context);
            // A weight of 1 on each of the three children splits the row's leftover space equally
            // between them.
            toggleButton.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1);
            TextView left = new TextView(context);
            left.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1);
            TextView right = new TextView(context);
            right.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 1);
            
            // Both labels share one ColorStateList, so each label's colour follows its own
            // Selected state, which is bound below.
            var colorStateList = ColorStateListFactory.CreateSelectedList(SharedThemeManager.DarkTheme.Brand, SharedThemeManager.DarkTheme.Element);
            left.SetTextColor(colorStateList);
            right.SetTextColor(colorStateList);

            // The order of these calls sets the on-screen order: switch, left label, right label.
            AddView(toggleButton);
            AddView(left);
            AddView(right);

            // Bindings do not work otherwise...
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ProgramItemControl, TestPageProgramViewModel>();

                // Taps run the toggle command, while the target with no name uses the switch's
                // default binding property.
                set.Bind(toggleButton).For("Click").To(vm => vm.AvailableToggleCommand);
                set.Bind(toggleButton).To(vm => vm.ToggleAvailable);

                set.Bind(left).To(vm => vm.NameLeft);
                set.Bind(left).For("Click").To(vm => vm.LeftButtonSelectedCommand);
                // Selected drives the colour list above, so SelectedLeft decides which theme
                // colour the left label shows.
                set.Bind(left).For(v => v.Selected).To(vm => vm.SelectedLeft);

                set.Bind(right).To(vm => vm.NameRight);
                set.Bind(right).For("Click").To(vm => vm.RightButtonSelectedCommand);
                set.Bind(right).For(v => v.Selected).To(vm => vm.SelectedRight);

                // None of the bindings in the set take effect until Apply is called.
                set.Apply();
            });
        }
    }
}

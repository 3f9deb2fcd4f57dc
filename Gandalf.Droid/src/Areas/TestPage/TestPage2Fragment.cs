/*
 * Builds the second test page. It inflates the layout, sets two fixed labels, and lists the view
 * model's programs in a repeating layout. It also ties an E2E switch to the view model through a
 * binding set, which must be applied before the view is returned.
 */
using Gandalf.ViewModels;
using MvvmCross.Droid.Support.V4;
using Android.Views;
using Android.OS;
using Android.Runtime;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Areas.TestPage
{
    [Register("gandalf.droid.areas.testpage.TestPage2Fragment")]
    public class TestPage2Fragment : MvxFragment<TestPage2ViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var ignore = this.BindingInflate(Resource.Layout.fragment_screen_test_page_2, null);

            ignore.FindViewById<TextView>(Resource.Id.textMisc).Text = "Programs";
            ignore.FindViewById<TextView>(Resource.Id.textE2EProgramText).Text = "E2E";
            var switchE2E = ignore.FindViewById<Switch>(Resource.Id.switchE2E);
            var programsList = ignore.FindViewById<MvxLinearLayout>(Resource.Id.layoutPrograms);
            programsList.ItemTemplateId = Resource.Layout.cell_test_page_programs;
            // Set directly rather than through the binding set, so the list shows the collection
            // the view model holds when the view is created.
            programsList.ItemsSource = ViewModel.ProgramsList;

            //Bindings
            var set = this.CreateBindingSet<TestPage2Fragment, TestPage2ViewModel>();
            // A click runs the toggle command. The binding on the next line keeps the switch's
            // default property in step with E2EProgramEnabled.
            set.Bind(switchE2E).For("Click").To(vm => vm.OnE2EProgramSwitchToggleCommand);
            set.Bind(switchE2E).To(vm => vm.E2EProgramEnabled);
            set.Apply();

            return ignore;
        }
    }
}

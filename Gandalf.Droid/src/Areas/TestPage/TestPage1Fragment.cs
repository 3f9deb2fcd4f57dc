/*
 * Builds the first test page's view by inflating a layout that supports bindings, then filling a
 * repeating linear layout with one header cell for each entry in the view model's setting
 * sections.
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
    [Register("gandalf.droid.areas.testpage.TestPage1Fragment")]
    public class TestPage1Fragment : MvxFragment<TestPage1ViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated with no parent, so the root comes back unattached and the fragment host
            // adds it.
            var ignore = this.BindingInflate(Resource.Layout.fragment_screen_test_page, null);
            var selectHearingInstrumentToPair = ignore.FindViewById<MvxLinearLayout>(Resource.Id.layoutSelectHearingInstrumentToPair);
            selectHearingInstrumentToPair.ItemTemplateId = Resource.Layout.cell_test_page_header;
            // This is assigned once rather than bound, so if the view model later replaces this
            // property, the list does not see the new value.
            selectHearingInstrumentToPair.ItemsSource = ViewModel.HISettingSections;
            return ignore;
        }

    }
}

/*
 * Hosts a test page with two colour text fields and a PNS handle field. Only the PNS handle field
 * is bound to the view model. The two colour fields get a TextChanged handler while the fragment
 * is resumed, and it keeps the cursor at the end of the text after each change. The field
 * references are kept so that OnResume and OnPause attach and detach the handler on the same
 * instances.
 */
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.TestPage
{
    [Register("gandalf.droid.areas.testpage.TestPage4Fragment")]
    public class TestPage4Fragment : MvxFragment<TestPage4ViewModel>
    {
        private EditText _customBrandColorEditText;
        private EditText _customBrandAlternateColorEditText;
        private EditText _pnsHandleEditText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = this.BindingInflate(Resource.Layout.TestPage4_TestPageFragment, null);
            _customBrandColorEditText = rootView.FindViewById<EditText>(Resource.Id.editText);
            _customBrandAlternateColorEditText = rootView.FindViewById<EditText>(Resource.Id.editText2);
            _pnsHandleEditText = rootView.FindViewById<EditText>(Resource.Id.pnsHandle);

            var set = this.CreateBindingSet<TestPage4Fragment, TestPage4ViewModel>();
            set.Bind(_pnsHandleEditText).To(vm => vm.PNSHandle);
            set.Apply();

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The handler is added here and removed in OnPause, so it is attached once per visible
            // period and does not pile up across resumes.
            _customBrandColorEditText.TextChanged += OnTextChanged;
            _customBrandAlternateColorEditText.TextChanged += OnTextChanged;
        }

        public override void OnPause()
        {
            _customBrandColorEditText.TextChanged -= OnTextChanged;
            _customBrandAlternateColorEditText.TextChanged -= OnTextChanged;
            base.OnPause();
        }

        /// <summary>
        /// Setting the selection to Length() puts the caret after the last character; for the text
        /// "abc" that gives position 3.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as EditText).SetSelection((sender as EditText).Length());
        }
    }
}

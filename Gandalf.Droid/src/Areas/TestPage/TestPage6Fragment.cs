/*
 * Shows a call-setup test page. Five buttons and a switch forward their clicks to view-model
 * commands, and four text fields are bound two-way to the caller name, API key, session id and
 * token id properties. While the fragment is resumed, every edit in any of those fields also makes
 * the view model store the field values. The stored copy therefore follows the user's typing. The
 * field references are kept because OnResume and OnPause need the same instances to attach and
 * detach the handler.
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
    [Register("gandalf.droid.areas.testpage.TestPage6Fragment")]
    public class TestPage6Fragment : MvxFragment<TestPage6ViewModel>
    {
        private EditText _callerNameEditText;
        private EditText _apiKeyEditText;
        private EditText _sessionIdEditText;
        private EditText _tokenIdEditText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = this.BindingInflate(Resource.Layout.TestPage6_TestPageFragment, null);
            rootView.FindViewById<TextView>(Resource.Id.topLabel).Text = "Tele Audiology";

            var button1 = rootView.FindViewById<Button>(Resource.Id.button1);
            var button2 = rootView.FindViewById<Button>(Resource.Id.button2);
            var button3 = rootView.FindViewById<Button>(Resource.Id.button3);
            var button4 = rootView.FindViewById<Button>(Resource.Id.button4);
            var button5 = rootView.FindViewById<Button>(Resource.Id.button5);
            var toggle = rootView.FindViewById<Switch>(Resource.Id.toggle);

            _callerNameEditText = rootView.FindViewById<EditText>(Resource.Id.caller_name);
            _apiKeyEditText = rootView.FindViewById<EditText>(Resource.Id.api_key);
            _sessionIdEditText = rootView.FindViewById<EditText>(Resource.Id.session_id);
            _tokenIdEditText = rootView.FindViewById<EditText>(Resource.Id.token_id);

            var set = this.CreateBindingSet<TestPage6Fragment, TestPage6ViewModel>();
            // Binding the "Click" event by name sends each tap to the named view-model command.
            set.Bind(button1).For("Click").To(vm => vm.OnDefault1);
            set.Bind(button2).For("Click").To(vm => vm.OnDefault2);
            set.Bind(button3).For("Click").To(vm => vm.OnDisplayInfo);
            set.Bind(button4).For("Click").To(vm => vm.OnStartCall);
            set.Bind(button5).For("Click").To(vm => vm.OnCreateOpenTokConfig);
            // With TwoWay, typed text flows into the view model, and changes on the view model
            // refresh the field.
            set.Bind(_callerNameEditText).For(t => t.Text).To(vm => vm.CallerName).TwoWay();
            set.Bind(_apiKeyEditText).For(t => t.Text).To(vm => vm.OpenTokApiKey).TwoWay();
            set.Bind(_sessionIdEditText).For(t => t.Text).To(vm => vm.OpenTokSessionId).TwoWay();
            set.Bind(_tokenIdEditText).For(t => t.Text).To(vm => vm.OpenTokTokenId).TwoWay();
            // The switch's click, not its checked state, is what triggers the command.
            set.Bind(toggle).For("Click").To(vm => vm.OnLATestModeVisible);
            set.Apply();

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Each field gets one handler here, and the handler is removed in OnPause, so each
            // edit causes one store call and handlers do not stack across resumes.
            _callerNameEditText.AfterTextChanged += OnAfterTextChanged;
            _apiKeyEditText.AfterTextChanged += OnAfterTextChanged;
            _sessionIdEditText.AfterTextChanged += OnAfterTextChanged;
            _tokenIdEditText.AfterTextChanged += OnAfterTextChanged;
        }

        public override void OnPause()
        {
            _callerNameEditText.AfterTextChanged -= OnAfterTextChanged;
            _apiKeyEditText.AfterTextChanged -= OnAfterTextChanged;
            _sessionIdEditText.AfterTextChanged -= OnAfterTextChanged;
            _tokenIdEditText.AfterTextChanged -= OnAfterTextChanged;
            base.OnPause();
        }

        /// <summary>
        /// It ignores which field changed; every edit asks the view model to store all the values.
        /// </summary>
        void OnAfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            ViewModel.StoreValuesInTextfields();
        }
    }
}

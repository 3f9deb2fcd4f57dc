/*
 * Builds a read-only diagnostics page for the fifth test screen. It inflates the layout, sets one
 * fixed heading, looks up sixteen text views and binds each one to a single view model property
 * through one binding set. Nothing here reads the values. Once Apply runs, the bindings carry the
 * values into the views and keep updating them whenever the view model raises change
 * notifications.
 */
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Gandalf.Droid.Areas.TestPage
{
    [Register("gandalf.droid.areas.testpage.TestPage5Fragment")]
    public class TestPage5Fragment : MvxFragment<TestPage5ViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var ignore = this.BindingInflate(Resource.Layout.fragment_screen_test_page_5, null);

            ignore.FindViewById<TextView>(Resource.Id.textPairingSettings).Text = "Values in HI";

            // Left and right locals read the same setting for each side. Each local here feeds
            // exactly one binding further down, so adding a field means adding both a lookup and a
            // binding.
            var textLeftHiRFTEnabled = ignore.FindViewById<TextView>(Resource.Id.textLeftHiRFTEnabled);
            var textRightHiRFTEnabled = ignore.FindViewById<TextView>(Resource.Id.textRightHiRFTEnabled);
            var textLeftHiRFUEnabled = ignore.FindViewById<TextView>(Resource.Id.textLeftHiRFUEnabled);
            var textRightHiRFUEnabled = ignore.FindViewById<TextView>(Resource.Id.textRightHiRFUEnabled);
            //VALUES
            var textLeftHIRFTValue = ignore.FindViewById<TextView>(Resource.Id.textLeftHiRFTValue);
            var textRightHIRFTValue = ignore.FindViewById<TextView>(Resource.Id.textRightHiRFTValue);

            var textRFUEnabled = ignore.FindViewById<TextView>(Resource.Id.textRFUEnabled);
            var textLAEnabled = ignore.FindViewById<TextView>(Resource.Id.textLAEnabled);
            var textConsentStatus = ignore.FindViewById<TextView>(Resource.Id.textConsentStatus);
            var textConsentOrigin = ignore.FindViewById<TextView>(Resource.Id.textConsentOrigin);
            var textCRC_Left = ignore.FindViewById<TextView>(Resource.Id.textCRC_Left);
            var textCRC_Right = ignore.FindViewById<TextView>(Resource.Id.textCRC_Right);
            var textRFUCertValid = ignore.FindViewById<TextView>(Resource.Id.textRFUCertValid);
            var textRFUPackValid = ignore.FindViewById<TextView>(Resource.Id.textRFUPackValid);
            var textFWVLeft = ignore.FindViewById<TextView>(Resource.Id.textFWVLeft);
            var textFWVRight = ignore.FindViewById<TextView>(Resource.Id.textFWVRight);

            // A binding without For targets the view's default property, which is Text for a
            // TextView. Non-string properties such as the enabled flags are therefore shown as
            // text.
            var set = this.CreateBindingSet<TestPage5Fragment, TestPage5ViewModel>();
            set.Bind(textLeftHiRFTEnabled).To(vm => vm.IsLeftHIRftEnabled);
            set.Bind(textRightHiRFTEnabled).To(vm => vm.IsRightHIRftEnabled);
            set.Bind(textLeftHiRFUEnabled).To(vm => vm.IsLeftHIRfuEnabled);
            set.Bind(textRightHiRFUEnabled).To(vm => vm.IsRightHIRfuEnabled);
            set.Bind(textLeftHIRFTValue).To(vm => vm.LeftHiCloudRftValue);
            set.Bind(textRightHIRFTValue).To(vm => vm.RightHiCloudRftValue);
            // The explicit For(v => v.Text) names the same property the other lines reach by
            // default, so this binding behaves like its neighbours.
            set.Bind(textRFUEnabled).For(v => v.Text).To(vm => vm.IsRfuEnabledGlobally);
            set.Bind(textLAEnabled).To(vm => vm.IsLAEnabledForPatientHis);
            set.Bind(textConsentStatus).To(vm => vm.ConsentStatus);
            set.Bind(textConsentOrigin).To(vm => vm.ConsentOrigin);
            set.Bind(textCRC_Left).To(vm => vm.CRC_Left);
            set.Bind(textCRC_Right).To(vm => vm.CRC_Right);
            set.Bind(textRFUCertValid).To(vm => vm.RFUCertValid);
            set.Bind(textRFUPackValid).To(vm => vm.RFUPackageValid);
            set.Bind(textFWVLeft).To(vm => vm.FWVLeft);
            set.Bind(textFWVRight).To(vm => vm.FWVRight);

            // Without Apply, none of the sixteen bindings are attached and the text views keep
            // whatever the layout gives them.
            set.Apply();
            return ignore;
        }

    }
}

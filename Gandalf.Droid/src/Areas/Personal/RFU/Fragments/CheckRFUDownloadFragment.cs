/*
 * Shows a full-screen dialog with four text views that report certificate and package validity for
 * the right and left sides. The view is inflated with binding support and its labels are bound to
 * matching view model properties. On start, the dialog window is stretched to fill the screen.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.ROS.RFU;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.Personal.RFU.Fragments
{
    [Register("gandalf.droid.areas.personal.rfu.fragments.CheckRFUDownloadFragment")]
    public class CheckRFUDownloadFragment : MvxDialogFragment<CheckRFUDownloadViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The binding context must be in place before BindingInflate and CreateBindingSet,
            // which both depend on it.
            this.EnsureBindingContextSet(savedInstanceState);


            // The layout is inflated with no parent. The root is cast to LinearLayout, so the
            // layout's root element must be one.
            var view = (LinearLayout)this.BindingInflate(Resource.Layout.fragment_rfu_download_det, null);
            var firstRfuDetailText = view.FindViewById<TextView>(Resource.Id.txt_right_cert);
            var secondRfuDetailText = view.FindViewById<TextView>(Resource.Id.txt_right_package);
            var firstRfuLeftEarText = view.FindViewById<TextView>(Resource.Id.txt_left_cert);
            var secondRfuLeftEarText = view.FindViewById<TextView>(Resource.Id.txt_left_package);

            var set = this.CreateBindingSet<CheckRFUDownloadFragment, CheckRFUDownloadViewModel>();


            // The txt_right_* views take the Right_ properties and the txt_left_* views take the
            // Left_ properties. The cert view shows certificate validity and the package view
            // shows package validity.
            set.Bind(firstRfuDetailText)
               .To(vm => vm.Right_RFUCertValid);

            set.Bind(secondRfuDetailText)
               .To(vm => vm.Right_RFUPackageValid);

            set.Bind(firstRfuLeftEarText)
               .To(vm => vm.Left_RFUCertValid);

            set.Bind(secondRfuLeftEarText)
               .To(vm => vm.Left_RFUPackageValid);


            set.Apply();

            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // This theme gives a black background and no title bar.
            return new Dialog(this.Context, Android.Resource.Style.ThemeBlackNoTitleBar);
        }
        public override void OnStart()
        {
            base.OnStart();
            Dialog dialog = this.Dialog;

            // Dialog is null when the fragment is hosted as a plain embedded fragment rather than
            // as a dialog. The layout call is skipped in that case.
            if (dialog != null)
            {
                int width = ViewGroup.LayoutParams.MatchParent;
                int height = ViewGroup.LayoutParams.MatchParent;
                // Setting MatchParent on both axes after the base OnStart makes the dialog cover
                // the whole window instead of wrapping its content.
                dialog.Window.SetLayout(width, height);
            }

        }

    }
}

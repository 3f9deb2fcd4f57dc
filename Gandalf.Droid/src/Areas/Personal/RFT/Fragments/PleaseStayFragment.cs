/*
 * Shows the please-stay screen in the activity's frame content container by inflating
 * please_stay_view with MvvmCross bindings and painting it with the light theme background.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.InstallRfx;
using Gandalf.ViewModels.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Common;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
    [MvxFragment(typeof(DroidActivityViewModel), Resource.Id.frameContentId, true)]
    [Register("PleaseStayFragment")]
    public class PleaseStayFragment : RosFragment<PleaseStayViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base view is not used, because the bound layout inflated next is returned as the
            // fragment's view.
            base.OnCreateView(inflater, container, savedInstanceState);
            // False leaves attaching to the fragment manager, which adds the returned view to the
            // container.
            var rootView = this.BindingInflate(Resource.Layout.please_stay_view, container, false);
            rootView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            return rootView;
        }
    }
}

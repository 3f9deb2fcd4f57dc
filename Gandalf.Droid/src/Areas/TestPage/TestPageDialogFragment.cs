/*
 * Shows a dialog that pages through seven test fragments, with a dot indicator below them.
 * OnCreateDialog supplies a dialog with a transparent background. OnCreateView inflates the bound
 * layout and fills the ViewPager with fragment and view-model pairs. It then hands the pager to
 * the DotsView and sizes the root to the full display.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.TestPage
{
    public class TestPageDialogFragment : MvxDialogFragment<TestPageViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The binding context has to exist before BindingInflate so the layout's bindings
            // resolve against this fragment's view model.
            this.EnsureBindingContextSet(savedInstanceState);

            var rootView = this.BindingInflate(Resource.Layout.TestPage_TestPageDialogFragment, null);

            var viewPager = rootView.FindViewById<ViewPager>(Resource.Id.viewPager);
            if (viewPager != null)
            {
                var fragments = new List<MvxFragmentPagerAdapter.FragmentInfo>
            {
                new MvxFragmentPagerAdapter.FragmentInfo("RecyclerView 1",typeof(TestPage1Fragment),typeof(TestPage1ViewModel)),
                new MvxFragmentPagerAdapter.FragmentInfo("RecyclerView 2",typeof(TestPage2Fragment),typeof(TestPage2ViewModel)),
                new MvxFragmentPagerAdapter.FragmentInfo("RecyclerView 3",typeof(TestPage3Fragment),typeof(TestPage3ViewModel)),
                new MvxFragmentPagerAdapter.FragmentInfo("RecyclerView 4",typeof(TestPage4Fragment),typeof(TestPage4ViewModel)),
                new MvxFragmentPagerAdapter.FragmentInfo("RecyclerView 5",typeof(TestPage5Fragment),typeof(TestPage5ViewModel)),
                new MvxFragmentPagerAdapter.FragmentInfo("RecyclerView 6",typeof(TestPage6Fragment),typeof(TestPage6ViewModel)),
                new MvxFragmentPagerAdapter.FragmentInfo("RecyclerView 7",typeof(TestPage7Fragment),typeof(TestPage7ViewModel))
            };

                // ChildFragmentManager is used because the pages are nested inside this dialog
                // fragment.
                viewPager.Adapter = new MvxFragmentPagerAdapter(this.Context, this.ChildFragmentManager, fragments);
                // Setting the limit to the page count keeps all seven pages alive off screen, so
                // swiping never tears down a page or its state.
                viewPager.OffscreenPageLimit = fragments.Count;
            }

            var dotsView = rootView.FindViewById<DotsView>(Resource.Id.dotsView);
            dotsView.SetViewPager(viewPager);

            // Width and height come from the display metrics in pixels, so the content fills the
            // screen.
            rootView.LayoutParameters = new ViewGroup.LayoutParams(Activity.Resources.DisplayMetrics.WidthPixels, Activity.Resources.DisplayMetrics.HeightPixels);

            return rootView;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new Dialog(this.Context, 16973946);
            // The transparent window background lets the inflated layout decide what appears
            // around its content.
            var drawable = new ColorDrawable(Color.Transparent);
            dialog.Window.SetBackgroundDrawable(drawable);
            return dialog;
        }
    }
}

/*
 * Fragment that inflates its layout and injects a fragment of a given type into the container with
 * the given resource id, passing its own view model along. OnCreateView asks
 * IsFragmentAlreadyInjected, which answers true when the activity's fragment manager holds no
 * fragment of that type, and injects only then, so an instance already present is not added again.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Shared.Fragments
{
    public abstract class DeepNavigatingViewPagerFragment : MvxFragment
    {
        readonly Type _injectedFragmentType;
        readonly int _resourceLayoutId;
        readonly int _resourceId;

        protected DeepNavigatingViewPagerFragment(int resourceLayoutId, int resourceId, Type injectedFragmentType)
        {
            _resourceLayoutId = resourceLayoutId;
            _resourceId = resourceId;
            _injectedFragmentType = injectedFragmentType;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(_resourceLayoutId, null);

            if (Activity is GNBaseActivity activity && IsFragmentAlreadyInjected(activity, _injectedFragmentType))
            {
                activity.InjectFragment(_resourceId, _injectedFragmentType, ViewModel);
            }
            
            return view;
        }

        bool IsFragmentAlreadyInjected(FragmentActivity currentActivity, Type injectedFragmentType)
        {
            if (currentActivity.SupportFragmentManager.Fragments == null)
                return false;
            
            // A null fragment list returns false, so nothing is injected; null entries in the list
            // are skipped.
            return currentActivity.SupportFragmentManager.Fragments.FirstOrDefault(x =>
                x != null && x.GetType() == injectedFragmentType) == null;
        }
    }
}

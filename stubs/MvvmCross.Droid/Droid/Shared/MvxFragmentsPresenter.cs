// Stand-in for MvvmCross 5.1 (not served): shows view models as fragments of host activities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Shared.Presenter
{
    /// <summary>
    /// An activity that shows fragments for view models.
    /// </summary>
    public interface IMvxFragmentHost
    {
        bool Show(MvxViewModelRequest request, Bundle bundle, Type fragmentType, MvxFragmentAttribute fragmentAttribute);

        bool Close(IMvxViewModel viewModel);
    }

    /// <summary>
    /// A view with an MvxFragment attribute is a fragment: it is shown in the top activity when
    /// that activity hosts fragments and shows a view model of the attribute's parent type; else
    /// the parent's activity is started with the fragment's request in its intent, and shows it
    /// once created. Any other view is shown as an activity.
    /// </summary>
    public class MvxFragmentsPresenter : MvxAndroidViewPresenter
    {
        /// <summary>
        /// The intent extra (and fragment argument) that carries a fragment's request.
        /// </summary>
        public const string ViewModelRequestBundleKey = "__mvxViewModelRequest";

        public MvxFragmentsPresenter(IEnumerable<Assembly> androidViewAssemblies)
            : base(androidViewAssemblies)
        {
        }

        public override void Show(MvxViewModelRequest request)
        {
            var viewType = Mvx.Resolve<IMvxViewsContainer>().GetViewType(request.ViewModelType);
            var attributes = viewType.GetCustomAttributes<MvxFragmentAttribute>(true).ToList();
            if (attributes.Count == 0)
            {
                ShowActivity(request);
                return;
            }
            var hostViewModel = (Activity as IMvxView)?.ViewModel;
            var attribute = attributes.FirstOrDefault(a => a.ParentActivityViewModelType.IsInstanceOfType(hostViewModel));
            if (attribute != null && Activity is IMvxFragmentHost host
                && host.Show(request, FragmentArguments(request), viewType, attribute))
            {
                return;
            }
            ShowActivity(new MvxViewModelRequest(attributes[0].ParentActivityViewModelType, null, null), request);
        }

        protected virtual void ShowActivity(MvxViewModelRequest request, MvxViewModelRequest fragmentRequest = null)
        {
            var intent = CreateIntentForRequest(request);
            if (fragmentRequest != null)
            {
                intent.PutExtra(ViewModelRequestBundleKey, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(fragmentRequest));
            }
            Show(intent);
        }

        public override void Close(IMvxViewModel viewModel)
        {
            var viewType = Mvx.Resolve<IMvxViewsContainer>().GetViewType(viewModel.GetType());
            if (viewType.GetCustomAttributes<MvxFragmentAttribute>(true).Any())
            {
                CloseFragment(viewModel);
            }
            else
            {
                CloseActivity(viewModel);
            }
        }

        protected virtual void CloseActivity(IMvxViewModel viewModel)
        {
            base.Close(viewModel);
        }

        protected virtual void CloseFragment(IMvxViewModel viewModel)
        {
            if (!(Activity is IMvxFragmentHost host) || !host.Close(viewModel))
            {
                MvvmCross.Platform.Platform.MvxTrace.Warning("No fragment of {0} to close", viewModel.GetType().Name);
            }
        }

        public static Bundle FragmentArguments(MvxViewModelRequest request)
        {
            var bundle = new Bundle();
            bundle.PutString(ViewModelRequestBundleKey, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(request));
            return bundle;
        }
    }
}

// Stand-in for MvvmCross 5.1 (not served): shows view models as activities.
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Content;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Droid.Views
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    /// <summary>
    /// Shows a request by starting, from the top activity, the activity that shows its view
    /// model, with the request in the intent; closes a view model by finishing the top activity
    /// when it shows that view model.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            AndroidViewAssemblies = androidViewAssemblies;
        }

        protected IEnumerable<Assembly> AndroidViewAssemblies { get; }

        public virtual Activity Activity => Mvx.TryResolve(out IMvxAndroidCurrentTopActivity top) ? top.Activity : null;

        public virtual void Show(MvxViewModelRequest request)
        {
            Show(CreateIntentForRequest(request));
        }

        protected virtual void Show(Intent intent)
        {
            var activity = Activity;
            if (activity == null)
            {
                MvxTrace.Warning("Cannot Resolve current top activity");
                return;
            }
            activity.StartActivity(intent);
        }

        protected virtual Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            var viewType = Mvx.Resolve<IMvxViewsContainer>().GetViewType(request.ViewModelType);
            var intent = new Intent(Application.Context, viewType);
            intent.PutExtra(MvxActivityAdapter.ExtrasKey, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(request));
            return intent;
        }

        /// <summary>
        /// Only a close hint is acted on here and every other hint is just traced; the MvvmCross
        /// presenter first offers each hint to the handlers added with AddPresentationHintHandler,
        /// which this stub does not have.
        /// </summary>
        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint close)
            {
                Close(close.ViewModelToClose);
                return;
            }
            MvxTrace.Warning("Hint ignored {0}", hint.GetType().Name);
        }

        public virtual void Close(IMvxViewModel viewModel)
        {
            var activity = Activity;
            if (!(activity is IMvxView view) || view.ViewModel != viewModel)
            {
                MvxTrace.Warning("Ignoring close for viewmodel - rootframe has no current page");
                return;
            }
            activity.Finish();
        }
    }
}

// Stand-in for MvvmCross 5.1 (not served): what an Mvx activity does at each step of its life.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Views;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Droid.Views
{
    public static class MvxActivityViewExtensions
    {
        /// <summary>
        /// Makes an event-source activity that is an IMvxAndroidView behave as an Mvx activity:
        /// before its OnCreate it gets its view model (from the request its intent carries, with
        /// the state it saved), a new intent loads the view model it asks for, its view model's
        /// state is saved with the activity's, and the top activity is followed.
        /// </summary>
        public static void AddEventListeners(this IMvxEventSourceActivity activity)
        {
            if (activity is IMvxAndroidView view)
            {
                new MvxActivityAdapter(activity, view);
            }
        }
    }

    internal sealed class MvxActivityAdapter
    {
        /// <summary>
        /// The intent extra that carries the serialized view model request.
        /// </summary>
        internal const string ExtrasKey = "MvxLaunchData";

        private const string SavedStateKey = "MvxSaveState";

        private readonly IMvxAndroidView _view;

        public MvxActivityAdapter(IMvxEventSourceActivity source, IMvxAndroidView view)
        {
            _view = view;
            source.CreateWillBeCalled += OnCreateWillBeCalled;
            source.ResumeCalled += (sender, e) => MvxAndroidLifetimeMonitor.Instance.OnTop(Activity);
            source.NewIntentCalled += OnNewIntentCalled;
            source.SaveInstanceStateCalled += OnSaveInstanceStateCalled;
            source.DestroyCalled += OnDestroyCalled;
        }

        private Activity Activity => (Activity)_view;

        private void OnCreateWillBeCalled(object sender, MvxValueEventArgs<Bundle> e)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(Activity.ApplicationContext).EnsureInitialized();
            MvxAndroidLifetimeMonitor.Instance.OnTop(Activity);
            if (_view.ViewModel == null)
            {
                _view.ViewModel = LoadViewModel(Activity.Intent, SavedState(e.Value));
            }
        }

        private void OnNewIntentCalled(object sender, MvxValueEventArgs<Intent> e)
        {
            if (e.Value?.HasExtra(ExtrasKey) == true)
            {
                _view.ViewModel = LoadViewModel(e.Value, null);
            }
        }

        private void OnSaveInstanceStateCalled(object sender, MvxValueEventArgs<Bundle> e)
        {
            if (_view.ViewModel == null || e.Value == null)
            {
                return;
            }
            var state = new MvxBundle();
            _view.ViewModel.SaveState(state);
            e.Value.PutString(SavedStateKey, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(state.Data));
        }

        private void OnDestroyCalled(object sender, EventArgs e)
        {
            if (Activity.IsFinishing)
            {
                _view.ViewModel?.ViewDestroy();
            }
            MvxAndroidLifetimeMonitor.Instance.OnDestroyed(Activity);
        }

        private static IMvxBundle SavedState(Bundle bundle)
        {
            var text = bundle?.GetString(SavedStateKey);
            return text == null ? null
                : new MvxBundle(Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(text));
        }

        /// <summary>
        /// The view model the intent's request names, if it fits the view's ViewModel property;
        /// else the property's own type; a view that declares no view model class gets an
        /// MvxNullViewModel.
        /// </summary>
        private IMvxViewModel LoadViewModel(Intent intent, IMvxBundle savedState)
        {
            var viewModelType = MvxViewsContainer.ViewModelTypeOf(_view.GetType());
            if (viewModelType == null)
            {
                return new MvxNullViewModel();
            }
            var text = intent?.GetStringExtra(ExtrasKey);
            var request = text == null ? null : Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(text);
            if (request?.ViewModelType == null || !viewModelType.IsAssignableFrom(request.ViewModelType))
            {
                if (request != null)
                {
                    MvxTrace.Warning("{0} was asked to show {1}; it shows {2}", _view.GetType().Name, request.ViewModelType?.Name, viewModelType.Name);
                }
                request = new MvxViewModelRequest(viewModelType, null, null);
            }
            return Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, savedState);
        }
    }

    /// <summary>
    /// Follows which activity is on top for the presenter and IMvxAndroidCurrentTopActivity.
    /// </summary>
    public class MvxAndroidLifetimeMonitor : MvvmCross.Platform.Droid.Platform.IMvxAndroidCurrentTopActivity
    {
        public static MvxAndroidLifetimeMonitor Instance { get; } = new MvxAndroidLifetimeMonitor();

        private WeakReference<Activity> _top;

        public Activity Activity => _top != null && _top.TryGetTarget(out var activity) ? activity : null;

        internal void OnTop(Activity activity)
        {
            _top = new WeakReference<Activity>(activity);
        }

        internal void OnDestroyed(Activity activity)
        {
            if (Activity == activity)
            {
                _top = null;
            }
        }
    }
}

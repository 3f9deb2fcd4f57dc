using System;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using MvvmCross.Binding;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using Common.Logging;
using Gandalf.Droid.Cross.Android10Fix;
using Gandalf.Helpers;
using Gandalf.ViewModels.Common.Reconnect;

using static Gandalf.Droid.Areas.EntryFlow.EntryFlowFragmentActivity;
using Gandalf.Droid.Areas.EntryFlow;
using Gandalf.ViewModels.EntryFlow;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reflection;

namespace Gandalf.Droid.Cross
{
    /// <summary>
    /// Routes dialog fragments, entry-flow screens and the connection-status view to their own
    /// handling, and reports each shown view through OnViewShowing.
    /// </summary>
    internal sealed class DroidPresenter : MvxFragmentsPresenter, IGNPresenter
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidPresenter>();
        /// <summary>
        /// The key to store the intent extras defining the ViewModel to recover.
        /// </summary>
        private const string ExtrasKey = "MvxLaunchData";

        private IMvxViewsContainer _mvxViewsContainer;
        private GNBaseActivity _activityToBeDestroyed;
        private MvxViewModelRequest _request;
        private Type _viewType;

        public DroidPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
            this._mvxViewsContainer = Mvx.Resolve<IMvxViewsContainer>();
        }

        protected override void Show(Intent intent)
        {
            // Starting an activity from the application context needs the NewTask flag. This path
            // raises no view-showing event.
            if (Activity == null)
            {
                MvxTrace.Warning("Cannot Resolve current top activity");
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
                return;
            }

            // Started before StartActivity so it captures the outgoing activity. It is not
            // awaited, so the intent is sent at once and the event follows once Activity changes,
            // or after about 2 seconds.
            WaitForActivity(() =>
            {
                this.ViewShowing(Activity as IMvxView);
            });

            Activity.StartActivity(intent);
        }

		protected override void ShowActivity(MvxViewModelRequest request, MvxViewModelRequest fragmentRequest = null)
		{
			ExceptionHelper.CatchAll(() =>
			{
                var viewType = this._mvxViewsContainer.GetViewType(request.ViewModelType);

				// Dialog fragments are shown over the current GNBaseActivity instead of starting
				// an activity.
				if (viewType.IsSubclassOf(typeof(MvxDialogFragment)))
				{
					var gnActivity = this.GNBaseActivity;
					if (gnActivity == null)
					{
						logger.Warn($"Couldn't show dialog fragment {viewType}, because current activity is not of GNBaseActivity.");
						return;
					}

					// ***Additional code to work around the bug, when particular dialog fragments do not show as
					// a modal dialog when the app is shut down and restarted after a period in background longer or
					// equal to access token lifetime (typically around 15 minutes).
					if (gnActivity.IsFinishing)
					{
						// This case is an extreme one, meaning that the code will not take effect when the
						// pause duration is at least ~15 minutes.
						// The ViewModel is paused and thus its suspend method runs. Consequently, a cold-started
						// activity is going to finish soon due to having no valid tokens receiving attempt when its
						// ViewModelLifecycle.AppActiveAfterSuspend.Execute method runs.
						this.ShowDialogOnPreviousActivity(request, viewType, gnActivity);
					}
					else
					{
						this.GNBaseActivity.ShowDialogFragment(request, viewType);
					}
				}
				else if (fragmentRequest?.ViewModelType == typeof(PairingFlowScanOverviewViewModel) ||
                         fragmentRequest?.ViewModelType == typeof(EntryFlowPrepareViewModel))
				{
					// These two entry points start EntryFlowFragmentActivity. ClearTop closes any
					// activities above an existing instance of it, and the serialized fragment
					// request under ExtrasKey tells it which view model to restore.
					Intent intent = new Intent(Activity, typeof(EntryFlowFragmentActivity));
					intent.AddFlags(ActivityFlags.ClearTop);

                    var serializer = Mvx.Resolve<IMvxNavigationSerializer>();
                    intent.PutExtra(ExtrasKey, serializer.Serializer.SerializeObject(fragmentRequest));
                    Activity.StartActivity(intent, intent.Extras);
				}
                else if (fragmentRequest?.ViewModelType.IsSubclassOf(typeof(EntryFlowViewModel)) ?? false)
                {
                    // For other entry-flow fragments, the activity request takes the fragment's
                    // parameters so both are built from the same values.
                    request.ParameterValues = fragmentRequest.ParameterValues;
                    base.ShowActivity(request, fragmentRequest);
                }
				else
				{
					// Calling the protected method "base.ShowActivity",
					// where the variables "request" and "fragmentRequest" are passed as parameters
					// wrapped into an inner class anonymous function.
					// Without this mechanism the compiled app crashes with a NotSupportedException
					// in runtime after having switched to Release configuration.
					ExecuteBaseShowActivityManually();

					// Definition of the inner method
					void ExecuteBaseShowActivityManually()
					{
						base.ShowActivity(request, fragmentRequest);
					}
				}
			});
        }

        protected override void CloseActivity(IMvxViewModel viewModel)
        {
            Type view = this._mvxViewsContainer.GetViewType(viewModel.GetType());

            // The connection-status view closes its fragment and then still goes on to
            // base.CloseActivity. Dialog fragments return early, so no activity is closed for
            // them.
            if (viewModel.GetType() == typeof(ConnectionStatusViewModel))
            {
                if (GNBaseActivity == null)
                {
                    logger.Warn("Couldn't close connection fragment, because current activity is not of GNBaseActivity.");
                    return;
                }
                GNBaseActivity.CloseConnectionFragment();
            }
            else if (view.IsSubclassOf(typeof(MvxDialogFragment)))
            {
                this.GNBaseActivity.CloseDialogFragment(viewModel);
                return;
            }

            base.CloseActivity(viewModel);
        }

        protected override void CloseFragment(IMvxViewModel viewModel)
        {
            // Closing any entry-flow view model finishes the whole hosting activity, not just the
            // fragment.
            if (viewModel is EntryFlowViewModel)
            {
                this.Activity.Finish();
            }
            else
            {
                base.CloseFragment(viewModel);
            }
        }

        /// <summary>
        /// Shows dialog on previous activity.
        /// Occurs when the activity, that was supposed to show the dialog fragment, is being destroyed.
        /// </summary>
        /// <param name="request">View model request.</param>
        /// <param name="viewType">View type.</param>
        /// <param name="activityToBeDestroyed">Activity to be destroyed.</param>
        private void ShowDialogOnPreviousActivity(MvxViewModelRequest request, Type viewType, GNBaseActivity activityToBeDestroyed)
        {
            // Only one pending dialog is held; a later call replaces the stored request and view
            // type.
            _request = request;
            _viewType = viewType;
            _activityToBeDestroyed = activityToBeDestroyed;
            _activityToBeDestroyed.DestroyCalled += OnActivityDestroyCalled;
        }

        /// <summary>
        /// Method is called when activity is being destroyed and this clas has requested a dialog fragment to be shown.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnActivityDestroyCalled(object sender, EventArgs e)
        {
            // Unsubscribing makes this run once per stored request. The dialog then goes to
            // whichever GNBaseActivity is current after the destruction. If there is none, the
            // dialog is dropped and the stored state cleared.
            if (_activityToBeDestroyed != null)
            {
                _activityToBeDestroyed.DestroyCalled -= OnActivityDestroyCalled;
            }

            _activityToBeDestroyed = null;

            var gnActivity = GNBaseActivity;
            if (gnActivity == null)
            {
                _request = null;
                _viewType = null;
                return;
            }

            gnActivity.ShowDialogFragment(_request, _viewType);
            _request = null;
            _viewType = null;
        }

        /// <summary>
        /// Gets the current activity as GNBaseActivity, or null if there is none.
        /// </summary>
        private GNBaseActivity GNBaseActivity
        {
            get
            {
                if (Activity == null)
                {
                    MvxBindingTrace.Trace(MvxTraceLevel.Warning, "Activity property in GNPresenter is null!");
                    return null;
                }

                var gnActivity = Activity as GNBaseActivity;
                if (gnActivity == null)
                {
                    // A splash screen is expected not to be a GNBaseActivity, so no warning is
                    // logged for it; null is still returned.
                    if (!(Activity is SplashScreen))
                    {
                        MvxBindingTrace.Trace(
                      MvxTraceLevel.Warning,
                      "Current shown Activity of type: " +
                      $"{Activity.GetType()} is not of base type GNBaseActivity! This could be a problem when the app has to show dialogfragment for current shown activity.");
                    }
                }

                return gnActivity;
            }
        }

        public event EventHandler<ViewShowingEventArgs> OnViewShowing;

        /// <summary>
        /// For a fragment activity, the first fragment with a visible menu supplies the view model;
        /// otherwise the activity's own view model is used. MvxNullViewModel is reported as null.
        /// </summary>
        public IMvxViewModel CurrentShownViewModel
        {
            get
            {
                if (Activity is FixedMvxFragmentActivity fixedMvxFragment)
                {
                    var fragments = fixedMvxFragment.SupportFragmentManager.Fragments;
                    if (fragments != null && fragments.Any())
                    {
                        try
                        {
                            // Null fragment entries are skipped. If reading the fragments throws,
                            // it is logged and the activity's view model is used instead.
                            var currentFragment = fixedMvxFragment.SupportFragmentManager.Fragments.FirstOrDefault(x => x?.IsMenuVisible == true);
                            if (currentFragment is MvxFragment mvxFragment)
                            {
                                return mvxFragment.ViewModel;
                            }

                            if (currentFragment is MvxDialogFragment dialogFragment)
                            {
                                return dialogFragment.ViewModel;
                            }
                        }
                        catch(Exception ex)
                        {
                            MvxTrace.Warning($"Exception thrown in DroidPresenter.CurrentShownViewModel! Ex: {ex.Message}");
                        }
                    }

                    if (fixedMvxFragment.ViewModel == null)
                    {
                        MvxTrace.Warning("Couldn't get current ViewModel type, because top most activity ViewModel is null!");
                        return null;
                    }

                    return fixedMvxFragment.ViewModel;
                }

                if (Activity is IMvxView idmMvxAndroid)
                {
                    return idmMvxAndroid.ViewModel is MvxNullViewModel ? null : idmMvxAndroid.ViewModel;
                }
                return null;
            }
        }

        /// <summary>
        /// Polls every 100 ms until Activity differs from the one seen at the start or 2 seconds
        /// pass, then runs completion either way. Example: a new activity appearing at 350 ms is
        /// noticed on the fourth check, at about 400 ms.
        /// </summary>
        private async Task WaitForActivity(Action completion)
        {
            var start = System.Environment.TickCount;

            var currentActivity = this.Activity;
            while (currentActivity == this.Activity && TimeSpan.FromMilliseconds(System.Environment.TickCount - start).TotalSeconds < 2)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            }

            completion?.Invoke();
        }

        private void ViewShowing(IMvxView view)
        {
            // Nothing is computed when there are no subscribers.
            if (this.OnViewShowing != null)
            {
                var viewModel = this.CurrentShownViewModel ?? view?.ViewModel;
                if (viewModel == null)
                {
                    // No view model exists yet, so the type of the view's ViewModel property is
                    // reported with a null view model; listeners still learn which screen is
                    // showing.
                    var viewModelProperty = view?.GetType().GetProperties().FirstOrDefault(p => p.Name == "ViewModel");
                    if (viewModelProperty != null)
                    {
                        this.OnViewShowing.Invoke(this, new ViewShowingEventArgs(viewModelProperty.PropertyType, null));
                        return;
                    }
                }

                this.OnViewShowing.Invoke(this, new ViewShowingEventArgs(viewModel));
            }
        }
    }
}

/*
 * A base class for startup rules that show one view model and finish when it reports completion or
 * is closed. When TViewModel implements IRuleShowDialog, it is loaded and executed directly, and
 * its OnCompletion resolves the rule. Otherwise the rule hooks the view dispatcher and navigates
 * to TViewModel. It attaches to OnCompletion when the dispatcher reports the view shown, and
 * treats a close of that type as completion with the default result. Completion reaches Complete
 * through OnClose, which derived rules override to store the result.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;
using Gandalf.ViewModels;

namespace Gandalf.Managers.StartupManager.Rules
{
    public abstract class ShowViewRuleAsync<TViewModel, TResult> : RuleAsync
        where TViewModel : IMvxViewModel, IRuleCompletion<TResult>
    {
        /// <summary>
        /// Passed both into the bundle and to navigation; null unless a derived rule overrides it.
        /// </summary>
        protected virtual object ParametersValues
        {
            get
            {
                return null;
            }
        }

        public override async Task<bool> ExecuteAsync()
        {
            // Start comes first so that a completion raised during Execute or navigation has a
            // source to resolve.
            Start();

            if (typeof(IRuleShowDialog<TResult>).GetTypeInfo().IsAssignableFrom(typeof(TViewModel).GetTypeInfo()))
            {
                var request = new MvxViewModelRequest(typeof (TViewModel), new MvxBundle(ParametersValues.ToSimplePropertyDictionary()), null);
                // When loading does not yield an IRuleShowDialog, control falls through to the
                // navigation path below.
                var ruleShowDialog = Mvx.Resolve<MvvmCross.Core.ViewModels.IMvxViewModelLoader>().LoadViewModel(request, null) as IRuleShowDialog<TResult>;
                if (ruleShowDialog != null)
                {
                    ruleShowDialog.OnCompletion += RuleCompletion_OnCompletion;
                    ruleShowDialog.Execute();
                    return await Wait();
                }
            }

            // The show and close handlers are attached only when the main-thread dispatcher is an
            // IGNViewDispatcher.
            var multiViewDispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance as IGNViewDispatcher;
            if (multiViewDispatcher != null)
            {
                // Subscribed before navigating so that the show and close notifications for this
                // view are not missed.
                multiViewDispatcher.ShowViewModelCalled += ViewDispatcher_ShowViewModelCalled;
                multiViewDispatcher.CloseCalled += ViewDispatcher_CloseCalled;
            }
            NavigationHelper.ShowViewModel<TViewModel>(ParametersValues);
            return await Wait();
        }

        /// <summary>
        /// Overrides call the base so that Complete resolves the pending Wait.
        /// </summary>
        protected virtual void OnClose(TResult result)
        {
            Complete();
        }

        private void RuleCompletion_OnCompletion(object sender, TResult e)
        {
            var ruleCompletion = sender as IRuleCompletion<TResult>;
            if (ruleCompletion != null)
            {
                // Each handler unsubscribes itself once used, so a run reacts to a single
                // completion.
                ruleCompletion.OnCompletion -= RuleCompletion_OnCompletion;
            }

            var viewDispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance as IGNViewDispatcher;
            if (viewDispatcher != null)
            {
                viewDispatcher.CloseCalled -= ViewDispatcher_CloseCalled;
            }

            OnClose(e);
        }

        private void ViewDispatcher_ShowViewModelCalled(object sender, ViewModelEventArgs e)
        {
            var viewModel = e.ViewModel;
            if (viewModel is TViewModel)
            {
                var ruleCompletion = viewModel as IRuleCompletion<TResult>;
                if (ruleCompletion != null)
                {
                    ruleCompletion.OnCompletion += RuleCompletion_OnCompletion;
                }
            }

            var viewDispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance as IGNViewDispatcher;
            if (viewDispatcher != null)
            {
                // Unsubscribed after the first view model reported of any type, so OnCompletion is
                // attached only when that first one is a TViewModel.
                viewDispatcher.ShowViewModelCalled -= ViewDispatcher_ShowViewModelCalled;
            }
        }

        private void ViewDispatcher_CloseCalled(object sender, ViewModelEventArgs e)
        {
            // Closing any other view model type is ignored; closing TViewModel completes with
            // default(TResult), which is false for bool.
            if (e.ViewModelType == typeof(TViewModel))
            {
                var viewDispatcher = sender as IGNViewDispatcher;
                if (viewDispatcher != null)
                {
                    viewDispatcher.CloseCalled -= ViewDispatcher_CloseCalled;
                }

                OnClose(default(TResult));
            }
        }
    }
}

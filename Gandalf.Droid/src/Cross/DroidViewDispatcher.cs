/*
 * Runs view-model navigation and presentation changes on the Android main thread through the
 * injected presenter, and raises events so other code can track views being shown, closed,
 * refreshed or closed hierarchically. Show events come from the presenter's OnViewShowing, when it
 * implements IGNPresenter, and from explicit next presses. Close events come from close hints and
 * back presses. In ChangePresentation the events fire synchronously before the hint is handed to
 * the presenter, so subscribers learn of a close or refresh ahead of the presenter acting on it.
 */
using System;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

namespace Gandalf.Droid.Cross
{
    public class DroidViewDispatcher : MvxAndroidMainThreadDispatcher, IMvxViewDispatcher, IGNViewDispatcher
    {
        private readonly IMvxAndroidViewPresenter _presenter;

        public event EventHandler<ViewModelEventArgs> ShowViewModelCalled;

        public event EventHandler<ViewModelEventArgs> CloseCalled;

        public event EventHandler<ViewModelEventArgs> RefreshViewModelCalled;

        public event EventHandler<Gandalf.ViewModels.HierachicalClosePresentationHint> HierachicalCloseCalled;

        public DroidViewDispatcher(IMvxAndroidViewPresenter presenter)
        {
            this._presenter = presenter;

            // Only an IGNPresenter exposes OnViewShowing; with any other presenter,
            // ShowViewModelCalled is raised only by OnDroidNextPressed.
            if (this._presenter is IGNPresenter droidPresenter)
            {
                droidPresenter.OnViewShowing += this.OnViewShowing;
            }
        }

        private void OnViewShowing(object sender, ViewShowingEventArgs e)
        {
            // Passes on both the view type and the view model, so a show event can carry just a
            // type when DroidPresenter found no view model.
            this.ShowViewModelCalled?.Invoke(this, new ViewModelEventArgs(e.ViewType, e.ViewModel));
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            // The request reaches the presenter inside the main-thread action; the return value
            // comes from RequestMainThreadAction, not from the presenter.
            return this.RequestMainThreadAction(
                () =>
                {
                    MvxTrace.TaggedTrace("DroidNavigation", "Navigate requested");
                    this._presenter.Show(request);
                });
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            // Each matching hint type raises its own event, and a hint whose target view model is
            // null raises nothing.
            if (hint is MvxClosePresentationHint closePresentationHint && closePresentationHint.ViewModelToClose != null)
            {
                this.CloseCalled?.Invoke(this, new ViewModelEventArgs(closePresentationHint.ViewModelToClose));
            }

            if (hint is Gandalf.ViewModels.RefreshViewModelPresentationHint refreshViewModelPresentationHint && refreshViewModelPresentationHint.ViewModelToRefresh != null)
            {
                this.RefreshViewModelCalled?.Invoke(this, new ViewModelEventArgs(refreshViewModelPresentationHint.ViewModelToRefresh));
            }

            if (hint is Gandalf.ViewModels.HierachicalClosePresentationHint hierachicalClosePresentationHint && hierachicalClosePresentationHint.ViewModelToClose != null)
            {
                this.HierachicalCloseCalled?.Invoke(this, hierachicalClosePresentationHint);
            }

            // Every hint reaches the presenter, whether or not an event fired.
            return this.RequestMainThreadAction(
                () =>
                {
                    this._presenter.ChangePresentation(hint);
                });
        }

        /// <summary>
        /// viewModelType lets callers report a type when they have no view model instance.
        /// </summary>
        public void OnDroidBackPressed(IMvxViewModel viewModel, Type viewModelType = null)
        {
            this.CloseCalled?.Invoke(this, new ViewModelEventArgs(viewModelType, viewModel));
        }

        public void OnDroidNextPressed(IMvxViewModel viewModel, Type viewModelType = null)
        {
            this.ShowViewModelCalled?.Invoke(this, new ViewModelEventArgs(viewModelType, viewModel));
        }
    }
}

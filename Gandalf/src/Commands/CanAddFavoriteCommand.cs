/*
 * Handles the add-favorite button. Execute first refuses to act when either hearing aid is mixed
 * in while a streaming program is selected, and shows a dialog explaining why. If a favorite is
 * already active, Execute updates that favorite from the current hearing aid settings instead of
 * adding one. Otherwise it asks the favorite manager whether a new favorite is possible and either
 * shows an error dialog or opens the details page. CanExecute enables the button when no favorite
 * is active, or when the aids are connected and differ from the active favorite.
 */
namespace Gandalf.Commands
{
    using System;
    using Classes;
    using Common;
    using Favorites;
    using Managers.CallManager;
    using Model;
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;
    using ViewModels;

    /// <summary>
    /// Defines a command to disable add favorite if not possible.
    /// </summary>
    public class CanAddFavoriteCommand : MvxViewModel, IMvxCommand
    {
        /// <summary>
        /// Used both to update an active favorite and to decide whether a new one may be added.
        /// </summary>
        private readonly IFavoriteManager _favoriteManager;
        /// <summary>
        /// Passed on unchanged as the fromOverview navigation parameter of the details page.
        /// </summary>
        private readonly bool _fromOverview;

        /// <summary>
        /// Initializes a new instance of the <see cref="CanAddFavoriteCommand"/> class.
        /// </summary>
        /// <param name="favoriteManager">Singleton of the favorite manager.</param>
        /// <param name="fromOverview"> Flag indicating if command is executed from the current program page.</param>
        public CanAddFavoriteCommand(IFavoriteManager favoriteManager, bool fromOverview)
        {
            this._favoriteManager = favoriteManager;
            this._fromOverview = fromOverview;
        }

        /// <summary>
        /// The can execute changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The can execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>true or false.</returns>
        public bool CanExecute(object parameter)
        {
            // The parameter is ignored, so every caller gets the same answer.
            return this.CanExecute();
        }

        /// <summary>
        /// The execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter)
        {
            // The parameter is ignored and the parameterless Execute runs.
            this.Execute();
        }

        /// <summary>
        /// Raises the can execute changed event.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Bound controls query CanExecute again when this event fires; Execute calls it after
            // updating a favorite, because that can change what HasHIChangedFromFavorite returns.
            this.CanExecuteChanged.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// The execute.
        /// </summary>
        public void Execute()
        {
            var manager = Mvx.GetSingleton<ProgramManager>();
            // Either side alone being mixed in is enough to reach the streaming check; if neither
            // side is mixed in, the check is skipped.
            if (manager.hearingSystem.HILeft.MixInState != HIMixInState.NotMixed || manager.hearingSystem.HIRight.MixInState != HIMixInState.NotMixed)
            {
                // A mixed-in state with a non-streaming program falls through to the normal add or
                // update path.
                if (manager.GetCurrentSelectedProgram().IsStreamingProgram)
                {
                    var audioManager = Mvx.GetSingleton<ICallManager>();
                    // The body text depends on IsInCall: the phone-call text during a call,
                    // otherwise the audio-streaming text.
                    DialogViewModel.ShowDialog(
                        title: new StringsIds("FavoriteDetailsLocationNotAvailableTitle"),
                        message: audioManager.IsInCall ? new StringsIds("FavoriteDetailsAddNotAvailablePhoneCallBody") : new StringsIds("FavoriteDetailsAddNotAvailableAudioStreamingBody"),
                        uitestid: UITestIDs.DialogBoxFavoriteLocationNotAvailable);
                    return;
                }
            }

            // An active favorite turns this command into an update of that favorite rather than an
            // add.
            var currentFavorite = Mvx.Resolve<ProgramManager>().Favorite;

            if (currentFavorite is not null)
            {
                this._favoriteManager.UpdateFavoriteBasedOnCurrentHISettings(currentFavorite);
                // After the update the aids match the favorite again, so the button state has to
                // be re-evaluated.
                this.RaiseCanExecuteChanged();
                return;
            }

            // InAutoProgram, InDAI, IsNotConnectedToHI and TwoDifferentPrograms all show the same
            // title, message and test id; only MaximumNumberExceeded shows its own message.
            switch (this._favoriteManager.CanAddFavorite())
            {
                case AddFavoriteEnumStatus.InAutoProgram:
                    DialogViewModel.ShowDialog(
                        title: new StringsIds("ProgramOverviewTitleAddFavorite"),
                        message: new StringsIds("ProgramOverviewMessageAddFavoriteError"),
                        uitestid: UITestIDs.DialogBoxFavoriteAddError);
                    break;
                case AddFavoriteEnumStatus.InDAI:
                    DialogViewModel.ShowDialog(
                        title: new StringsIds("ProgramOverviewTitleAddFavorite"),
                        message: new StringsIds("ProgramOverviewMessageAddFavoriteError"),
                        uitestid: UITestIDs.DialogBoxFavoriteAddError);
                    break;
                case AddFavoriteEnumStatus.IsNotConnectedToHI:
                    DialogViewModel.ShowDialog(
                        title: new StringsIds("ProgramOverviewTitleAddFavorite"),
                        message: new StringsIds("ProgramOverviewMessageAddFavoriteError"),
                        uitestid: UITestIDs.DialogBoxFavoriteAddError);
                    break;
                case AddFavoriteEnumStatus.TwoDifferentPrograms:
                    DialogViewModel.ShowDialog(
                        title: new StringsIds("ProgramOverviewTitleAddFavorite"),
                        message: new StringsIds("ProgramOverviewMessageAddFavoriteError"),
                        uitestid: UITestIDs.DialogBoxFavoriteAddError);
                    break;
                case AddFavoriteEnumStatus.MaximumNumberExceeded:
                    DialogViewModel.ShowDialog(
                        title: new StringsIds("ProgramOverviewTitleAddFavorite"),
                        message: new StringsIds("ProgramOverviewMessageMaxExceed"),
                        uitestid: UITestIDs.DialogBoxFavoriteMaxExceed);
                    break;
                case AddFavoriteEnumStatus.IsPossible:
                    // Id -1 opens the details page for a new favourite.
                    this.ShowViewModel<FavoritesDetailsViewModel>(new { favoriteId = -1, fromOverview = this._fromOverview });
                    break;
                // Any status not listed above returns without a dialog or navigation.
                default: return;
            }
        }

        /// <summary>
        /// The can execute.
        /// </summary>
        /// <returns>true or false.</returns>
        public bool CanExecute()
        {
            var programManager = Mvx.Resolve<ProgramManager>();
            // Example: with IsInFavorite false the result is true whatever the connection state;
            // with IsInFavorite true the result is true only if the aids are connected and have
            // changed from the favorite.
            return !programManager.IsInFavorite || (programManager.IsHIsConnected && programManager.HasHIChangedFromFavorite());
        }
    }
}

namespace Gandalf.Commands
{
    using System;
    using System.Collections.Generic;
    using Favorites;
    using MvvmCross.Core.ViewModels;
    using ViewModels;
    using static ViewModels.DialogViewModelInitArguments;

    /// <summary>
    /// Defines <see cref="DeleteAllEditProgramNamesCommand" />.
    /// </summary>
    public class DeleteAllEditProgramNamesCommand : MvxViewModel, IMvxCommand
    {
        // model
        private readonly FavoriteManager FavoriteManager;

        /// <summary>
        /// Occurs when can execute changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteAllEditProgramNamesCommand"/> class.
        /// </summary>
        /// <param name="favoriteManager">The favorite manager.</param>
        public DeleteAllEditProgramNamesCommand(FavoriteManager favoriteManager)
        {
            this.FavoriteManager = favoriteManager;
            // The handler is never detached, so the favourite manager's collection holds a
            // reference to this command for as long as the collection lives.
            this.AttachToFavoriteManager();
        }

        private void AttachToFavoriteManager()
        {
            this.FavoriteManager.Favorites.CollectionChanged += this.FavoritesCollectionChanged;
        }

        private void FavoritesCollectionChanged(object sender, EventArgs e)
        {
            this.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public void Execute()
        {
            this.ShowDialog();
        }

        /// <summary>
        /// Executes the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter)
        {
            this.Execute();
        }

        /// <summary>
        /// Determines whether this instance can be executed.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecute()
        {
            return this.FavoriteManager.HasFavorites();
        }

        /// <summary>
        /// Determines whether the specified parameter can be executed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        ///   <c>true</c> if the specified parameter can execute; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            return this.CanExecute();
        }

        /// <summary>
        /// Raises the can execute changed.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        private void ShowDialog()
        {
            DialogViewModel.ShowDialog(
                new Classes.StringsIds("ProgOverviewButtonDeleteAllFavorites"),
                new Classes.StringsIds(),
                this.GetDialogButtonList(),
                UITestIDs.DialogBoxFavoriteDelete
            );
        }

        /// <summary>
        /// Deletes all favorites.
        /// </summary>
        private void DeleteAllFavorites()
        {
            this.FavoriteManager.DeleteAllFavorites();
        }

        /// <summary>
        /// Gets the dialog button list.
        /// </summary>
        /// <returns>List of <see cref="DialogButtonViewModel"/>.</returns>
        private List<DialogButtonViewModel> GetDialogButtonList()
        {
            var cancelButton = CreateDefaultButton(new Classes.StringsIds("ProgOverviewButtonDeleteAllOptionNo"), null);
            // Deletion runs only from the Yes button. The No button is the default choice and does
            // nothing.
            var deleteButton = CreateDefaultButton(new Classes.StringsIds("ProgOverviewButtonDeleteAllOptionYes"), new MvxCommand(this.DeleteAllFavorites), true);
            return new List<DialogButtonViewModel> { cancelButton, deleteButton };
        }
    }
}

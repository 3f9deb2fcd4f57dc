/*
 * Body of the rename section for a favorite. The constructor prepares the card visuals from the
 * light theme: a base icon chosen by the favorite's program environment at extra-small size, a
 * clear-text icon, an error label and an edit-text label. FavoriteViewModel is not set by the
 * constructor, and until it is assigned ClearTextCommand does nothing. EditTextChangeCommand is
 * also left unset here.
 */
using Gandalf.Classes;
using Gandalf.Utils;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace Gandalf.ViewModels.Favorites
{
    public class SectionRenameViewModel : SectionContentViewModel
    {

        public SectionRenameViewModel(Gandalf.Favorites.Favorite favorite) : base()
        {
            this.CardViewBackgroundColor = SharedThemeManager.LightTheme.Background3;
            this.BaseIcon = new IconViewModel()
            {
                IconName = ImageResourceFactory.ImageFromEnvironmentID(favorite.ProgramEnvironmentId, IconSize.IconExtraSmall),
                NormalColor = SharedThemeManager.LightTheme.Element
            };
            this.CenterIcon = new IconViewModel()
            {
                IconName = "card_favorite_l",
                NormalColor = SharedThemeManager.LightTheme.Element
            };
            this.ClearTextIcon = new IconViewModel()
            {
                IconName = "icon_edit_delete_s",
                NormalColor = SharedThemeManager.LightTheme.Element
            };


            this.ErrorLabel = new LabelViewModel()
            {
                NormalColor = SharedThemeManager.LightTheme.Brand,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenterSelected

            };
            this.ErrorLabel.NormalColor = SharedThemeManager.LightTheme.Brand;
            // The error label starts with a single space passed as its text and a null first
            // argument, rather than an empty string.
            this.ErrorLabel.Text = new StringsIds(null, " ");
            this.ClearTextCommand = new MvxCommand(this.DoClearText);
            EditText = new LabelViewModel() { FontStyle = SharedThemeManager.LightTheme.FontStyles.CardTitle1EditActive };
        }
        /// <summary>
        /// Clears the name by writing an empty string to FavoriteViewModel.Name. The null check
        /// lets the command run before the section is bound to a favorite.
        /// </summary>
        private void DoClearText()
        {
            if(FavoriteViewModel!=null)
            {
                this.FavoriteViewModel.Name = string.Empty;
            }
        }


        public GNColor CardViewBackgroundColor { get; set; }
        public IconViewModel BaseIcon { get; set; }
        public IconViewModel CenterIcon { get; set; }
        public LabelViewModel EditText { get; set; }
        public IconViewModel ClearTextIcon { get; set; }

        public FavoriteViewModel FavoriteViewModel { get; set; }
        public ICommand ClearTextCommand { get; set; }
        public ICommand EditTextChangeCommand { get; set; }

        public LabelViewModel ErrorLabel { get; set; }
    }
}

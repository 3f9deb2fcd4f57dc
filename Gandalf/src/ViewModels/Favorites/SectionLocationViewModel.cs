/*
 * Body of the location section for a favorite. The constructor builds a
 * FavoriteMapLocationViewModel from the passed services, registers it as a child subview, and
 * prepares a label and a command for adding or removing the location. The command only rewrites
 * the label text from IsAddLocation, so that flag must already hold the desired state when the
 * command runs.
 */
using Gandalf.Cross.ViewModel;
using Gandalf.Utils;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.FineTuning;
using Gandalf.Classes;

using Gandalf.ViewModels.Common;
using Gandalf.Location;
using Persistence;
using Model;

namespace Gandalf.ViewModels.Favorites
{
    public class SectionLocationViewModel : SectionContentViewModel
    {
        #region Public Properties

        public StringsIds AddLocationText { get; set; }
        public StringsIds RemoveLocationText { get; set; }
        public LabelViewModel ToggleLocationLabel { get; set; }
        public MvxCommand ToggleLocationCommand { get; set; }
        public FavoriteMapLocationViewModel FavoriteMapLocationViewModel { get; set; }
        private bool _isAddLocation = false;
        public bool IsAddLocation
        {
            get => _isAddLocation;
            set => SetProperty(ref _isAddLocation, value);
        }
        /// <summary>
        /// This override only forwards to the base property, keeping its change notification.
        /// </summary>
        public override bool IsExpand
        {
            get => base.IsExpand;
            set => base.IsExpand = value;
        }
        #endregion

        #region constructor method
        public SectionLocationViewModel(FavoriteViewModel favoriteModel, Model.IHearingModel hearingModel, IPersistenceManager persistenceManager, ILocationManager locationManager, ICrossPlatformPermissions crossPlatformPermissions) : base()
        {
            this.FavoriteMapLocationViewModel = new FavoriteMapLocationViewModel(locationManager, favoriteModel, hearingModel, persistenceManager, crossPlatformPermissions);
            this.AddSubviewModel(this.FavoriteMapLocationViewModel);
            AddLocationText = new StringsIds("FavoriteDetailsLabelAddLocation");
            RemoveLocationText = new StringsIds("FavoriteDetailsLabelRemoveLocation");

            // The label starts with the add-location text, which matches the initial false
            // IsAddLocation.
            this.ToggleLocationLabel = new LabelViewModel()
            {
                Text = new StringsIds("FavoriteDetailsLabelAddLocation"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
            };

            this.ToggleLocationCommand = new MvxCommand(DoToggleLocation);

        }

        #endregion

        #region private method

        private void DoToggleLocation()
        {
            // Example: IsAddLocation true shows the remove-location text; false shows the
            // add-location text. IsAddLocation itself is not changed here.
            this.ToggleLocationLabel.Text = IsAddLocation ? RemoveLocationText : AddLocationText;
        }

        #endregion
    }
}

/*
 * Drives the screen for adding a new favorite or editing an existing one. Init either loads a
 * stored favorite or snapshots the current hearing-instrument state, wraps it in a
 * FavoriteViewModel and builds three expandable sections: rename, location and summary. Rename
 * text changes and program selection changes both feed the save command's can-execute check, which
 * also refreshes the name error shown in the first section. Saving stores the location, adds or
 * updates the favorite, starts region monitoring and records a tracking event, and cancel and
 * delete also record events. Init must run before any command, because the model and the sections
 * are only created there.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Gandalf.Classes;
using Gandalf.Cross.ViewModel;
using Gandalf.Favorites;
using Gandalf.Location;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Favorites;
using Model;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Persistence;

namespace Gandalf.ViewModels
{
    public class FavoritesDetailsViewModel : MvxSubviewModel
    {
        private readonly ITracker _tracker;
        private readonly IHearingModel _hearingModel;
        private readonly IFavoriteManager _favoriteManager;
        private readonly IProgramManager _programManager;
        private readonly IPersistenceManager _persistenceManager;
        private readonly ILocationManager _locationManager;
        private readonly ICrossPlatformPermissions _crossPlatformPermissions;

        private FavoriteViewModel _favoriteModel;
        private StringsIds _headerSectionLabel;
        private Favorite currentFavorite;

        /// <summary>
        /// Set in Init and passed unchanged into every tracking event this view model records.
        /// </summary>
        private bool _trackingInitiatedFromOverview;

        /// <summary>
        /// True when Init received an existing favorite id. This lets save skip the check that a
        /// new favorite can still be added.
        /// </summary>
        private bool _editingFavorite;

        /// <summary>
        /// Set at the start of DoSaveCommand so that CanExecuteSaveCommand then returns true
        /// without re-validating the name or touching the error label. Init resets it.
        /// </summary>
        private bool _finishedSaving;
        public Gandalf.ViewModels.Common.Reconnect.ConnectionStatusViewModel ReconnectModel { get; private set; }
        public HeaderViewModel Header { get; set; }
        public FooterViewModel Footer { get; set; }
        public GNColor PageBackgroundColor { get; set; }
        public MvxCommand CancelCommand { get; private set; }
        public MvxCommand SaveCommand { get; private set; }
        public MvxCommand DeleteCommand { get; private set; }
        public MvxCommand ShowDeleteDialogCommand { get; private set; }
        public MvxCommand<SectionHeaderViewModel> ToggleExpandCommand { get; private set; }
        public ObservableCollection<SectionViewModel> Sections { get; set; }

        public FavoritesDetailsViewModel(IHearingModel hearingModel,
                                  IFavoriteManager favoriteManager,
                                  IProgramManager programManager,
                                  IPersistenceManager persistenceManager,
                                  ILocationManager locationManager,
                                  ICrossPlatformPermissions crossPlatformPermissions,
                                  ITracker tracker)
        {
            _tracker = tracker;
            _hearingModel = hearingModel;
            _favoriteManager = favoriteManager;
            _programManager = programManager;
            _persistenceManager = persistenceManager;
            _locationManager = locationManager;
            _crossPlatformPermissions = crossPlatformPermissions;

            // The commands are created before the header because the header factory receives the
            // save and cancel commands. Delete and the delete dialog share one can-execute rule.
            CancelCommand = new MvxCommand(DoCancelCommand);
            SaveCommand = new MvxCommand(DoSaveCommand, CanExecuteSaveCommand);
            DeleteCommand = new MvxCommand(DoDeleteCommand, CanExecuteDeleteCommand);
            ShowDeleteDialogCommand = new MvxCommand(DoShowDeleteDialog, CanExecuteDeleteCommand);
            ToggleExpandCommand = new MvxCommand<SectionHeaderViewModel>(ToggleExpand);

            PageBackgroundColor = SharedThemeManager.LightTheme.PageStyle.PageBackgroundColor;
            // The empty title is replaced in Init with either the add or the edit caption.
            Header = HeaderViewModelFactory.CreateSaveHeader(new StringsIds(), ColorStyles.Light, SaveCommand, CancelCommand);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Removes the handler that Init subscribes, so program selection changes no longer
                // re-query this save command.
                _programManager.ProgramSelectionChanged -= ProgramManagerProgramSelectionChanged;
            }
            Sections.Clear();
        }

        public void Init(int favoriteId, bool fromOverview=false)
        {
            _finishedSaving = false;
            _trackingInitiatedFromOverview = fromOverview;
            // An id of -1 means a new favorite. Any other value is looked up as an existing
            // favorite, which gets the edit caption and a footer with a delete button.
            if (favoriteId != -1)
            {
                currentFavorite = _favoriteManager.GetFavorite(favoriteId);
                Header.Title.Text = new StringsIds("FavoriteDetailsHeaderEditFavorite");
                _headerSectionLabel = new StringsIds("FavoriteDetailsEditLabelRename");
                Footer = FooterViewModelFactory.CreateFooter(ColorStyles.Light);
                Footer.AddButton("icon_delete_s", new StringsIds("FavoriteDetailsEditButtonLabelDelete"), ShowDeleteDialogCommand);
                _editingFavorite = true;
            }
            else
            {
                // A new favorite starts from a snapshot of the current hearing-instrument
                // settings. It gets a generated default name that the manager reports as unique.
                currentFavorite = _favoriteManager.CreateFavoriteSnapShotFromHI();
                Header.Title.Text = new StringsIds("FavoriteDetailsHeaderAddFavorite");
                _headerSectionLabel = new StringsIds("FavoriteDetailsEditLabelName");
                currentFavorite.FriendlyName = CreatePotentialFavoriteName();
                _editingFavorite = false;
            }
            // The wrapper must exist before CreateSections, which hands it and its Model to the
            // section view models. _headerSectionLabel must also be set by now because
            // CreateSections reads it.
            _favoriteModel = new FavoriteViewModel(this, currentFavorite, _hearingModel, _favoriteManager);
            Sections = CreateSections();
            // Only the first section, rename, starts expanded. Its header title is flagged as
            // expanded too when a title is present.
            var firstSectionView = Sections?.FirstOrDefault();
            if (firstSectionView != null)
            {
                firstSectionView.IsExpand = true;
                if (firstSectionView?.SectionHeaderViewModel?.Title != null)
                {
                    firstSectionView.SectionHeaderViewModel.Title.IsExpanded = true;
                }
            }


            // From here on, a program selection change makes the view re-query whether save is
            // allowed. Dispose removes this subscription.
            _programManager.ProgramSelectionChanged += ProgramManagerProgramSelectionChanged;
        }

        /// <summary>
        /// Builds the rename, location and summary sections in that fixed order. DoUpdateErrorInfo
        /// relies on the rename section being first, and DoSaveCommand finds the location section
        /// by type. Every header shares ToggleExpandCommand, so each tap goes through ToggleExpand.
        /// </summary>
        private ObservableCollection<SectionViewModel> CreateSections()
        {
            var viewModels = new ObservableCollection<SectionViewModel>
            {
                new SectionViewModel
                {
                    SectionHeaderViewModel = new SectionHeaderViewModel
                    {
                        ToggleExpandCommand = ToggleExpandCommand
                    },
                    SectionContentViewModel = new SectionRenameViewModel(_favoriteModel.Model)
                    {
                        FavoriteViewModel = _favoriteModel,
                        EditTextChangeCommand = new MvxCommand(CheckTextErrors)
                    }
                },

                new SectionViewModel
                {
                    SectionHeaderViewModel = new SectionHeaderViewModel
                    {
                        ToggleExpandCommand = ToggleExpandCommand
                    },
                    SectionContentViewModel = new SectionLocationViewModel(_favoriteModel, _hearingModel, _persistenceManager, _locationManager, _crossPlatformPermissions)
                },

                new SectionViewModel
                {
                    SectionHeaderViewModel = new SectionHeaderViewModel
                    {
                        ToggleExpandCommand = ToggleExpandCommand
                    },
                    SectionContentViewModel = new SectionSummaryViewModel(_favoriteModel.Model, _tracker)
                }
            };

            // Titles and icons are assigned by index after construction. The rename caption comes
            // from _headerSectionLabel, which differs between adding and editing.
            viewModels[0].SectionHeaderViewModel.Title.Text = _headerSectionLabel;
            viewModels[0].SectionHeaderViewModel.Icon.IconName = "icon_edit_s";
            viewModels[1].SectionHeaderViewModel.Title.Text = new StringsIds("FavoriteDetailsLocationSectionHeader");
            viewModels[1].SectionHeaderViewModel.Icon.IconName = "icon_location_outline_s";
            viewModels[2].SectionHeaderViewModel.Title.Text = new StringsIds("FavoriteDetailsSummarySectionHeader");
            viewModels[2].SectionHeaderViewModel.Icon.IconName = "icon_finetune_s";

            // Each section is registered as a subview model of this view.
            foreach (var vm in viewModels)
                AddSubviewModel(vm);

            return viewModels;
        }

        private void ProgramManagerProgramSelectionChanged(object sender, EventArgs e)
        {
            // Re-evaluates CanExecuteSaveCommand, whose streaming-program and mix-in checks read
            // the connected instruments.
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Counts upward from the current number of favorites until the manager reports the name as
        /// unique. For example, with 3 favorites the first candidate is the default name followed
        /// by 4. If that name is taken, the next candidate ends in 5.
        /// </summary>
        private string CreatePotentialFavoriteName()
        {
            var potentialFavoriteName = string.Empty;
            var nrFavorites = _favoriteManager.Favorites.Count;

            do
            {
                nrFavorites++;
                potentialFavoriteName = string.Format("{0} {1}", Resources.Strings.FavoriteDetailsDefaultName, nrFavorites);
            }
            while (!_favoriteManager.IsFriendlyNameUnique(potentialFavoriteName));

            return potentialFavoriteName;
        }

        /// <summary>
        /// Acts only when the tapped header's section is collapsed: it then expands that section
        /// and collapses all the others. Passing null, or tapping an already expanded header,
        /// leaves every section unchanged.
        /// </summary>
        private void ToggleExpand(SectionHeaderViewModel headerVm)
        {
            if (headerVm != null)
                if (headerVm.IsExpand == false)
                    foreach (var section in Sections)
                        section.IsExpand = section.SectionHeaderViewModel == headerVm;
        }

        /// <summary>
        /// The checks run in order and the first one that fails returns false. First comes the
        /// streamer-with-mix-in status from CanAddFavorite. Next, any connected instrument
        /// streaming at the favorite's program index while any instrument has mix-in. Last, whether
        /// a new favorite may be added at all. Besides answering, the method updates the rename
        /// section's error display, so each re-query can change the visible error.
        /// </summary>
        private bool CanExecuteSaveCommand()
        {
            var favoriteResult = _favoriteManager.CanAddFavorite();
            if (favoriteResult == AddFavoriteEnumStatus.InStreamerAndMixInActive)
            {
                return false;
            }

            if(_hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments().Any(x => x.GetProgramForIndex((ProgramIndex)currentFavorite.ProgramIndex).IsStreamingProgram))
            {
                if (_hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments().Any(x => x.MixInState != HIMixInState.NoMixIn))
                {
                    return false;
                }
            }

            // Editing skips this check, so an existing favorite stays savable even when no further
            // favorites can be added.
            if (!_editingFavorite && favoriteResult != AddFavoriteEnumStatus.IsPossible)
            {
                return false;
            }

            if (_finishedSaving)
            {
                return true;
            }

            // Id 0 marks a favorite that is not yet stored, matching the add branch in
            // DoSaveCommand. A new favorite only needs a valid name. A stored one also needs
            // unsaved changes, and its error display is refreshed only once something has changed.
            if (_favoriteModel.Model.Id == 0)
            {
                var result = _favoriteModel.IsValidNameDuringEdit();
                DoUpdateErrorInfo(result);
                return result;
            }
            else
            {
                var result = _favoriteModel.HasChanges && _favoriteModel.IsValidNameDuringEdit();
                if (_favoriteModel.HasChanges)
                {
                    DoUpdateErrorInfo(result);
                }
                return result;
            }
        }

        /// <summary>
        /// Runs on each rename text change. The null guard covers calls made before Init has
        /// created the model.
        /// </summary>
        private void CheckTextErrors()
        {
            if (_favoriteModel == null) return;
            DoUpdateErrorInfo(_favoriteModel.IsValidNameDuringEdit());
        }
        /// <summary>
        /// Starts the error icon animation whenever overAllResult is false, then picks one message
        /// by priority: duplicate name, empty or whitespace name, too short, too long. Otherwise
        /// the label gets a single space. The method reads the first section, so Sections must
        /// already exist.
        /// </summary>
        private void DoUpdateErrorInfo(bool overAllResult)
        {
            var sectionViewModel = Sections.FirstOrDefault().SectionContentViewModel as SectionRenameViewModel;
            var headerViewModel = Sections.FirstOrDefault().SectionHeaderViewModel;

            headerViewModel.DoAnimateErrorIcon = !overAllResult;
            if (_favoriteModel.IsNameDuplicate())
            {
                sectionViewModel.ErrorLabel.Text = new StringsIds("FavoriteDetailsInfoSameNameError");
            }
            else if (string.IsNullOrWhiteSpace(_favoriteModel.Name))
            {
                sectionViewModel.ErrorLabel.Text = new StringsIds("FavoriteDetailsInfoEmptyNameError");
            }
            else if (IsNameTooShort(_favoriteModel.Name))
            {
                sectionViewModel.ErrorLabel.Text = new StringsIds("FavoriteDetailsInfoLengthNameErrorTooShort");
            }
            else if (IsNameTooLong(_favoriteModel.Name))
            {
                sectionViewModel.ErrorLabel.Text = new StringsIds("FavoriteDetailsInfoLengthNameErrorTooLong");
            }
            else
            {
                sectionViewModel.ErrorLabel.Text = new StringsIds(null," ");
            }
        }

        /// <summary>
        /// Counts text elements rather than chars, so a letter plus a combining accent counts as
        /// one. Surrounding whitespace is trimmed first. For example, " ab " trims to two elements,
        /// which is below the minimum of 3, so it is too short.
        /// </summary>
        private bool IsNameTooShort(string name)
        {
            var characterCount = StringInfo.ParseCombiningCharacters(name.Trim()).Count();
            return characterCount < 3;
        }

        /// <summary>
        /// Counts the text elements of the untrimmed name, so leading or trailing spaces count
        /// toward the limit. A name of 12 or more elements is too long.
        /// </summary>
        private bool IsNameTooLong(string name)
        {
            var characterCount = StringInfo.ParseCombiningCharacters(name).Count();
            return characterCount > 11;
        }
        
        private void DoSaveCommand()
        {
            // Set first so that CanExecuteSaveCommand reports true from now on without
            // re-validating.
            _finishedSaving = true;
            // Nothing is stored unless the location section is found. The view closes either way.
            var locationViewModel = Sections.Select(s => s.SectionContentViewModel).OfType<SectionLocationViewModel>().SingleOrDefault();
            if (null != locationViewModel)
            {
                locationViewModel.FavoriteMapLocationViewModel.StoreCurrentGeoLocation();

                Favorite favorite;
                // An unstored favorite is added, and the instance the manager returns is used for
                // region monitoring. A stored favorite is updated, and its own model is used.
                if (_favoriteModel.Model.Id == 0)
                {
                    favorite = _favoriteManager.AddFavorite(_favoriteModel.Model);
                }
                else
                {
                    _favoriteManager.UpdateFavorite(_favoriteModel.Model);
                    favorite = _favoriteModel.Model;
                }

                locationViewModel.FavoriteMapLocationViewModel.StartMonitoringRegion(favorite);
                
                // Records the save, passing the auto-update setting and the location flag as
                // strings.
                _tracker.FavoriteEvent().Added(_favoriteModel.Model.ProgramEnvironmentId, _favoriteModel.Model.ProgramIndex, "Save", _favoriteModel.Model.FriendlyName, locationViewModel.FavoriteMapLocationViewModel.FavoritesAutoUpdate.ToString(), _favoriteModel.Model.LocationEnabled.ToString(), _trackingInitiatedFromOverview);
            }

            Close(this);
        }

        private void DoCancelCommand()
        {
            // Records the same kind of event with "N/A" as the auto-update value, since no
            // location section is read here.
            _tracker.FavoriteEvent().Added(_favoriteModel.Model.ProgramEnvironmentId, _favoriteModel.Model.ProgramIndex, "Cancel", _favoriteModel.Model.FriendlyName, "N/A", _favoriteModel.Model.LocationEnabled.ToString(), _trackingInitiatedFromOverview);
            Close(this);
        }

        /// <summary>
        /// Uses the FavoriteManager singleton from the MvvmCross container rather than the injected
        /// manager. Only a favorite with a stored id is deleted and tracked, and the view closes in
        /// every case.
        /// </summary>
        private void DoDeleteCommand()
        {
            var favoritesManager = MvvmCross.Platform.Mvx.GetSingleton<FavoriteManager>();

            if (_favoriteModel.Model.Id != 0)
            {
                favoritesManager.DeleteFavorite(_favoriteModel.Model);
                _tracker.FavoriteEvent().Added(_favoriteModel.Model.ProgramEnvironmentId, _favoriteModel.Model.ProgramIndex, "Delete", _favoriteModel.Model.FriendlyName, "N/A", _favoriteModel.Model.LocationEnabled.ToString(), _trackingInitiatedFromOverview);
            }

            Close(this);
        }

        /// <summary>
        /// Enables delete and the delete dialog only for favorites that already have a stored id.
        /// </summary>
        private bool CanExecuteDeleteCommand()
        {
            return _favoriteModel.Model.Id != 0;
        }

        /// <summary>
        /// Asks for confirmation first. The deletion itself runs only through the yes button's
        /// DeleteCommand.
        /// </summary>
        private void DoShowDeleteDialog()
        {
            DialogViewModel.ShowDialog(new StringsIds("FavoriteDetailsDeleteFavoriteAlertTitle"),
                                       new StringsIds("FavoriteDetailsDeleteFavoriteAlertMessage"),
                                       CreateDialogButtons(),
                                       UITestIDs.DialogBoxFavoriteDelete);
        }

        /// <summary>
        /// Yields a cancel button with no command, then a yes button bound to DeleteCommand. Both
        /// buttons close the dialog.
        /// </summary>
        private System.Collections.Generic.IEnumerable<DialogButtonViewModel> CreateDialogButtons()
        {
            yield return DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ResponseOptionsCancelCaption"),
                                                                          null,
                                                                          isCloseButton: true);
            yield return DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ResponseOptionsYesCaption"),
                                                                          DeleteCommand,
                                                                          isCloseButton:true);
        }
    }
}

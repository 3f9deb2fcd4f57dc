/*
 * Backs the program overview: it lists the hearing system's programs in manual, auto, streamer and
 * favorite sections and marks the programs selected on the left and right instruments. It has a
 * normal mode, where tapping an item changes the active program, and an edit mode, where tapping
 * opens an editor. The constructor subscribes to ProgramManager events and builds commands,
 * toolbar buttons and section models in that order, because buttons and sections reuse the command
 * instances. Refreshes driven by the manager, the hearing instruments or the edit-mode toggle go
 * through ReflectState or its parts, marshalled to the main thread.
 * RefreshViewModelPresentationHint at the end is a separate hint carrying a view model to refresh.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Commands;
using Gandalf.Favorites;
using Gandalf.Managers;
using Model;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels
{
    public class ProgramOverviewViewModel : ThemedMvxViewModel
    {
        private readonly ITracker _tracker;
        /// <summary>
        /// Only its ProgramOverviewVisible flag is used, to hide this overview.
        /// </summary>
        private readonly HomeViewModel _owner;
        private ProgramManager programManager;
        private FavoriteManager favoriteManager;
        private IHearingSystem currentHearingSystem;
        private bool isInEditMode;
        /// <summary>
        /// Created once by CreateSections and never replaced; Sections holds only those that
        /// currently have programs.
        /// </summary>
        private ProgramSectionViewModel manualSectionModel;
        private ProgramSectionViewModel autoSectionModel;
        private ProgramSectionViewModel streamerSectionModel;
        private ProgramSectionViewModel favoriteSectionModel;

        /// <summary>
        /// The collection instance currently subscribed to, kept so its CollectionChanged handler
        /// can be removed when the manager swaps in a new collection.
        /// </summary>
        private ObservableCollection<ProgramInformation> programInformations;
        /// <summary>
        /// Footer buttons that IsInEditMode swaps in pairs: gotoEditMode with exitEditMode and
        /// addFavorite with deleteFavorites.
        /// </summary>
        private ToolbarButtonViewModel gotoEditMode;
        private ToolbarButtonViewModel exitEditMode;
        private ToolbarButtonViewModel addFavorite;
        private ToolbarButtonViewModel deleteFavorites;

        /// <summary>
        /// Pending refresh work accumulated by HandleHearingInstrumentPropertyChanged; each bit is
        /// cleared just before its work runs.
        /// </summary>
        private DirtyFlag toDo;

        public HeaderViewModel Header { get; set; }

        public FooterViewModel Footer { get; set; }

        public FrameBackground Background { get; set; }

        /// <summary>
        /// Rebuilt by ReflectAvailablePrograms in the fixed order manual, auto, streamer,
        /// favorites, holding only non-empty sections.
        /// </summary>
        public ObservableCollection<ProgramSectionViewModel> Sections { get; set; } = new ObservableCollection<ProgramSectionViewModel>();

        public FavoritesViewModel FavoritesViewModel { get; private set; }

        public IMvxCommand OnDeleteAllEditProgramNamesCommand { get; private set; }

        public IMvxCommand DeleteAllEditProgramNamesCommand { get; private set; }

        public IMvxCommand BeginEditProgramNamesCommand { get; private set; }

        public IMvxCommand CancelEditProgramNamesCommand { get; private set; }

        public IMvxCommand CloseEditProgramNamesCommand { get; private set; }

        public IMvxCommand AddFavoriteCommand { get; private set; }

        public IMvxCommand EditFavoriteCommand { get; private set; }

        public IMvxCommand SelectProgramItemCommand { get; set; }

        /// <summary>
        /// Sections not currently in Sections miss this pass; ReflectSection applies ColorStyle
        /// again when it re-adds one.
        /// </summary>
        internal override void SetupColors()
        {
            Header.ColorStyle = ColorStyle;
            Background.ColorStyle = ColorStyle;
            Footer.ColorStyle = ColorStyle;
            foreach (var section in Sections)
            {
                section.ColorStyle = ColorStyle;
            }
        }

        /// <summary>
        /// Placeholder items, so ReflectSelectedItem and IsInEditMode can touch these before any
        /// real item has matched; they are replaced by items found in the sections.
        /// </summary>
        private Gandalf.Home.Program.ProgramItemViewModel leftSelectedProgram = new Gandalf.Home.Program.ProgramItemViewModel(ColorStyles.Dark);

        private Gandalf.Home.Program.ProgramItemViewModel rightSelectedProgram = new Gandalf.Home.Program.ProgramItemViewModel(ColorStyles.Dark);

        /// <summary>
        /// Order matters: CreateActions must precede CreateHeadersAndFooters and CreateSections,
        /// which capture its command instances.
        /// </summary>
        public ProgramOverviewViewModel(HomeViewModel owner, ITracker tracker)
        {
            _owner = owner;
            _tracker = tracker;

            favoriteManager = Mvx.Resolve<FavoriteManager>();
            programManager = Mvx.Resolve<ProgramManager>();
            var model = Mvx.Resolve<IHearingModel>();

            FavoritesViewModel = new FavoritesViewModel(favoriteManager, model);

            AttachToProgramManager();
            CreateActions();
            CreateHeadersAndFooters();
            CreateSections();

            // Sets CurrentHearingSystem from the manager; its setter does nothing when the value
            // is unchanged, so the explicit ReflectState below makes sure the first refresh
            // happens.
            HearingSystemChangedListener(null, System.EventArgs.Empty);

            ReflectState();
        }

        /// <summary>
        /// The handler is attached to the collection only if the manager already has one;
        /// AvailableProgramCollectionChanged attaches it later when the collection is replaced.
        /// </summary>
        private void AttachToProgramManager()
        {
            programManager.ProgramSelectionChanged += ProgramSelectionChangedListener;
            programManager.HearingSystemChanged += HearingSystemChangedListener;

            programInformations = programManager.AvailableProgramDefinitions;
            if (programInformations != null)
            {
                programInformations.CollectionChanged += AvailableProgramDefinitionsCollectionChanged;
            }

            programManager.AvailableProgramCollectionChanged += AvailableProgramCollectionChanged;
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so changes
        /// are followed on exactly one collection, then refreshes.
        /// </summary>
        private void AvailableProgramCollectionChanged(object sender, System.EventArgs e)
        {
            if (programInformations != null)
            {
                programInformations.CollectionChanged -= AvailableProgramDefinitionsCollectionChanged;
            }
            programInformations = programManager.AvailableProgramDefinitions;
            if (programInformations != null)
            {
                programInformations.CollectionChanged += AvailableProgramDefinitionsCollectionChanged;
            }
            ReflectState();
        }

        /// <summary>
        /// Rebuilds the sections as well as the selection, since a selection change can change
        /// which items the sections show.
        /// </summary>
        private void ProgramSelectionChangedListener(object sender, System.EventArgs e)
        {
            InvokeOnMainThread(() =>
            {
                ReflectAvailablePrograms();
                ReflectSelectedItem();
            });
        }

        /// <summary>
        /// Goes through the CurrentHearingSystem setter, which rewires the per-instrument handlers.
        /// </summary>
        private void HearingSystemChangedListener(object sender, System.EventArgs e)
        {
            CurrentHearingSystem = programManager.hearingSystem;
        }

        private void DetachProgramManager()
        {
            if (programManager == null)
            {
                return;
            }
            CurrentHearingSystem = null;
            programManager.AvailableProgramDefinitions.CollectionChanged -= AvailableProgramDefinitionsCollectionChanged;
            programManager.HearingSystemChanged -= HearingSystemChangedListener;
            programManager.ProgramSelectionChanged -= ProgramSelectionChangedListener;
            programManager = null;
        }

        /// <summary>
        /// BeginEditProgramNamesCommand and CancelEditProgramNamesCommand are enabled in opposite
        /// modes, keyed on IsInEditMode.
        /// </summary>
        private void CreateActions()
        {
            DeleteAllEditProgramNamesCommand = new DeleteAllEditProgramNamesCommand(favoriteManager);
            BeginEditProgramNamesCommand = new MvxCommand(GotoEditMode, CanGotoEditMode);
            CancelEditProgramNamesCommand = new MvxCommand(ExitEditMode, CanExitEditMode);

            CloseEditProgramNamesCommand = new MvxCommand(Close, CanClose);

            SelectProgramItemCommand = new MvxCommand<Gandalf.Home.Program.ProgramItemViewModel>(SelectProgramItem, CanSelectProgramItem);

            AddFavoriteCommand = new CanAddFavoriteCommand(favoriteManager, fromOverview: true);
            EditFavoriteCommand = new MvxCommand<int>(ShowEditFavorite);
        }

        private void CreateHeadersAndFooters()
        {
            gotoEditMode = ButtonViewModelFactory.CreateToolbarButton(
                "icon_edit_s",
                new StringsIds("ProgOverviewButtonEdit"),
                BeginEditProgramNamesCommand,
                ColorStyles.Dark);

            addFavorite = ButtonViewModelFactory.CreateToolbarButton(
                "icon_plus_s",
                new StringsIds("ProgOverviewButtonAdd"),
                AddFavoriteCommand,
                ColorStyles.Dark);

            exitEditMode = ButtonViewModelFactory.CreateToolbarButton(
                "icon_dot_check_default_s",
                new StringsIds("ProgOverviewButtonDone"),
                CancelEditProgramNamesCommand,
                ColorStyles.Light);

            deleteFavorites = ButtonViewModelFactory.CreateToolbarButton(
                "icon_delete_s",
                new StringsIds("ProgOverviewButtonDeleteAll"),
                DeleteAllEditProgramNamesCommand,
                ColorStyles.Light);

            // The right-aligned header button has an empty label and runs CloseProgramOverview;
            // its icon is set on ButtonList[0] just below.
            Header = HeaderViewModelFactory.CreateHeader(new StringsIds("ProgOverviewHeaderTitle"), ColorStyles.Dark)
                .AddButton(new StringsIds(), new MvxCommand(CloseProgramOverview), Alignment.Right);

            Header.ButtonList[0].Icon.IconName = "icon_close_m";

            Background = new FrameBackground(ColorStyles.Dark);

            // gotoEditMode sits at index 0 and addFavorite at index 1, the position UpdateFooter
            // relabels.
            Footer = FooterViewModelFactory.CreateFooter(ColorStyles.Dark)
                .AddButton(gotoEditMode)
                .AddButton(addFavorite);

            ColorStyle = ColorStyles.Dark;
        }

        private void CreateSections()
        {
            CreateSection(new StringsIds("ProgOverviewSectionHeaderPrograms"), ref manualSectionModel);
            CreateSection(new StringsIds("ProgOverviewSectionHeaderAuto1"), ref autoSectionModel);
            CreateSection(new StringsIds("ProgOverviewSectionHeaderStreamers"), ref streamerSectionModel);
            CreateSection(new StringsIds("ProgOverviewSectionHeaderFavorites"), ref favoriteSectionModel);
        }

        /// <summary>
        /// Creates the section only when the field is null; it is not added to Sections here, that
        /// happens in ReflectSection once it has programs.
        /// </summary>
        private void CreateSection(StringsIds title, ref ProgramSectionViewModel model)
        {
            if (model != null)
            {
                return;
            }
            model = new ProgramSectionViewModel();
            model.Header.Text = title;
            model.SelectProgramItemCommand = SelectProgramItemCommand;
            model.ColorStyle = ColorStyle;
        }

        /// <summary>
        /// Skipped while editing, when no program list exists, or when no hearing instrument is
        /// connected, leaving the previous marks in place.
        /// </summary>
        private void ReflectSelectedItem()
        {
            if (programManager.AvailableProgramDefinitions == null)
            {
                return;
            }

            if (IsInEditMode)
            {
                return;
            }

            if (!CurrentHearingSystem.AnyConnectedHearingInstruments())
            {
                return;
            }

            // Clears the side letters of the previously selected items before the new left and
            // right items are looked up.
            leftSelectedProgram.SideVisible = false;
            rightSelectedProgram.SideVisible = false;

            leftSelectedProgram.ReflectEnabledState();
            rightSelectedProgram.ReflectEnabledState();

            // Every section is searched for both sides, and a later section's match overwrites an
            // earlier one, so a program present in several sections ends up marked in the last of
            // them in Sections order. ElementAtOrDefault yields null for an index outside the
            // list, which skips that side.
            foreach (var section in Sections)
            {
                var programData = programManager.AvailableProgramDefinitions.ElementAtOrDefault(programManager.AvailableIndexLeft);
                if (programData != null)
                {
                    var model = GetNewSelectedViewModel(section, programData);
                    if (model != null)
                    {
                        leftSelectedProgram = model;
                        leftSelectedProgram.Selected = true;
                        leftSelectedProgram.ReflectEnabledState();
                    }
                }

                programData = programManager.AvailableProgramDefinitions.ElementAtOrDefault(programManager.AvailableIndexRight);
                if (programData != null)
                {
                    var model = GetNewSelectedViewModel(section, programData);
                    if (model != null)
                    {
                        rightSelectedProgram = model;
                        rightSelectedProgram.Selected = true;
                        rightSelectedProgram.ReflectEnabledState();
                    }
                }
            }

            // Letters are shown only when the sides differ: left index 2 and right index 4 give
            // two items labelled left and right, while both at index 2 resolve to the same program
            // and show no letters.
            if (leftSelectedProgram.ProgramInformation != rightSelectedProgram.ProgramInformation)
            {
                leftSelectedProgram.SideLabel = new StringsIds("ProgramItemTopLeftLetter");
                rightSelectedProgram.SideLabel = new StringsIds("ProgramItemTopRightLetter");
                leftSelectedProgram.SideVisible = true;
                rightSelectedProgram.SideVisible = true;
            }
            else
            {
                leftSelectedProgram.SideVisible = false;
                rightSelectedProgram.SideVisible = false;
            }

            UpdateFooter();
        }

        /// <summary>
        /// Only reached through ReflectSelectedItem, which returns early in edit mode, so in
        /// practice it toggles the add button between Save with a check icon while a favorite is
        /// active and Add with a plus icon otherwise.
        /// </summary>
        private void UpdateFooter()
        {
            if (programManager.Favorite != null && !IsInEditMode)
            {
                Footer.ButtonList[1].Label.Text = new StringsIds("FavoriteDetailsButtonSave");
                Footer.ButtonList[1].Icon.IconName = "icon_check_s";
            }
            else
            {
                Footer.ButtonList[1].Label.Text = new StringsIds("ProgOverviewButtonAdd");
                Footer.ButtonList[1].Icon.IconName = "icon_plus_s";
            }
            AddFavoriteCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Favorite items share the Index of their base program, so a favorite is matched by Index
        /// plus Favorite.Id, and a plain program only by an item that has no favorite.
        /// </summary>
        private Gandalf.Home.Program.ProgramItemViewModel GetNewSelectedViewModel(ProgramSectionViewModel section, ProgramInformation programInformation)
        {
            if (programInformation.Favorite != null)
            {
                return section.Programs.FirstOrDefault(x => x.ProgramInformation != null && x.ProgramInformation.Index == programInformation.Index && x.ProgramInformation.Favorite != null && x.ProgramInformation.Favorite.Id == programInformation.Favorite.Id);
            }

            return section.Programs.FirstOrDefault(x => x.ProgramInformation != null && x.ProgramInformation.Index == programInformation.Index && x.ProgramInformation.Favorite == null);
        }

        /// <summary>
        /// In edit mode every item can be tapped to open an editor; otherwise the item decides
        /// whether it can be selected.
        /// </summary>
        private bool CanSelectProgramItem(Gandalf.Home.Program.ProgramItemViewModel selectedProgram) =>
            IsInEditMode
            || selectedProgram.CanSelectProgram();

        /// <summary>
        /// Edit mode opens the editor that fits the program; normal mode makes it the active
        /// program.
        /// </summary>
        private void SelectProgramItem(Gandalf.Home.Program.ProgramItemViewModel newSelectedProgram)
        {
            if (IsInEditMode)
            {
                // Auto programs cannot be edited, so only an informational dialog is shown.
                if (programManager.IsAutoProgram(newSelectedProgram.ProgramInformation))
                {
                    DialogViewModel.ShowDialog(new StringsIds("ProgramOverviewTitleEditAutoprogram"),
                                               new StringsIds("ProgramOverviewMessageEditAutoprogram"),
                                               float.NaN,
                                               DialogPlacement.NotSet,
                                               androidDismiss: true,
                                               uitestid: UITestIDs.DialogBoxUnable);

                    return;
                }

                // Plain programs open EditProgramViewModel by program index, favorites open
                // FavoritesDetailsViewModel by favorite id.
                if (!programManager.IsFavorite(newSelectedProgram.ProgramInformation))
                {
                    ShowViewModel<EditProgramViewModel>(new { programIndex = newSelectedProgram.ProgramInformation.Index });
                    return;
                }

                var favoriteId = newSelectedProgram.ProgramInformation.Favorite.Id;
                ShowViewModel<FavoritesDetailsViewModel>(new { favoriteId = favoriteId, fromOverview = true });
            }
            else
            {
                // The change is tracked with "Overview" as its source before the manager is asked
                // to switch programs.
                _tracker.ProgramEvent().ChangedProgram(newSelectedProgram.ProgramInformation.Index, newSelectedProgram.ProgramInformation.EnvironmentId, "Overview", programManager.IsInFavorite, "SmartPhone");

                ReflectSelectedItem();
                programManager.DidUISelectPreset = true;
                programManager.ChangeSelectedProgram(newSelectedProgram.ProgramInformation);
            }
        }

        private void ShowDefaultProgramOverview()
        {
            IsInEditMode = false;
        }

        private void ShowEditProgramOverview()
        {
            IsInEditMode = true;
        }

        /// <summary>
        /// Also leaves edit mode, so the overview reopens in normal mode.
        /// </summary>
        private void CloseProgramOverview()
        {
            _owner.ProgramOverviewVisible = false;
            IsInEditMode = false;
        }

        private void AvailableProgramDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReflectState();
        }

        /// <summary>
        /// ReflectSelectedItem must follow ReflectAvailablePrograms because it searches the freshly
        /// rebuilt Sections.
        /// </summary>
        private void ReflectState()
        {
            InvokeOnMainThread(() =>
            {
                ReflectAvailablePrograms();
                ReflectSelectedItem();
                AddFavoriteCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Each section filters the manager's programs with its own predicate, so a section empties
        /// out and disappears when no program matches it.
        /// </summary>
        private void ReflectAvailablePrograms()
        {
            Sections.Clear();
            ReflectSection(manualSectionModel, programManager.IsManualProgram);
            ReflectSection(autoSectionModel, programManager.IsAutoProgram);
            ReflectSection(streamerSectionModel, programManager.IsStreamerProgram);
            ReflectSection(favoriteSectionModel, programManager.IsFavorite);
        }

        /// <summary>
        /// The section filters itself for the current mode; the Contains check stops a duplicate
        /// add, and ColorStyle is applied because a re-added section may have missed SetupColors.
        /// </summary>
        private void ReflectSection(ProgramSectionViewModel programSection, System.Func<ProgramInformation, bool> query)
        {
            programSection.ReflectSection(query, IsInEditMode);

            if (programSection.Programs.Count > 0 && !Sections.Contains(programSection))
            {
                Sections.Add(programSection);
                programSection.ColorStyle = ColorStyle;
            }
        }

        /// <summary>
        /// SetProperty returns false for an unchanged value, so setting the same mode twice swaps
        /// no buttons and causes no refresh.
        /// </summary>
        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set
            {
                if (SetProperty(ref isInEditMode, value))
                {
                    if (value)
                    {
                        Footer.ReplaceButton(addFavorite, deleteFavorites);
                        Footer.ReplaceButton(gotoEditMode, exitEditMode);
                    }
                    else
                    {
                        Footer.ReplaceButton(deleteFavorites, addFavorite);
                        Footer.ReplaceButton(exitEditMode, gotoEditMode);
                    }

                    // Selected items lose their highlight while editing and get it back in normal
                    // mode.
                    leftSelectedProgram.Selected = !isInEditMode;
                    rightSelectedProgram.Selected = !isInEditMode;
                    // Edit mode uses the light style and normal mode the dark one, matching the
                    // styles given to the swapped footer buttons.
                    ColorStyle = value ? ColorStyles.Light : ColorStyles.Dark;
                    ReflectState();
                }
            }
        }

        /// <summary>
        /// Same reference: nothing happens. Otherwise the handler is removed from the old left and
        /// right instruments and added to the new ones, skipping null sides and a null system, and
        /// the view is refreshed.
        /// </summary>
        private IHearingSystem CurrentHearingSystem
        {
            get
            {
                return currentHearingSystem;
            }
            set
            {
                if (ReferenceEquals(currentHearingSystem, value))
                {
                    return;
                }

                if (currentHearingSystem != null)
                {
                    if (currentHearingSystem.HILeft != null)
                    {
                        currentHearingSystem.HILeft.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.CurrentHearingSystem_HI_PropertyChanged);
                    }
                    if (currentHearingSystem.HIRight != null)
                    {
                        currentHearingSystem.HIRight.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.CurrentHearingSystem_HI_PropertyChanged);
                    }
                }

                currentHearingSystem = value;

                if (currentHearingSystem != null)
                {
                    if (currentHearingSystem.HILeft != null)
                    {
                        currentHearingSystem.HILeft.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.CurrentHearingSystem_HI_PropertyChanged);
                    }
                    if (currentHearingSystem.HIRight != null)
                    {
                        currentHearingSystem.HIRight.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.CurrentHearingSystem_HI_PropertyChanged);
                    }
                }

                ReflectState();
            }
        }
        private void CurrentHearingSystem_HI_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvokeOnMainThread(() => HandleHearingInstrumentPropertyChanged(e));
        }

        /// <summary>
        /// Maps the changed property to pending work: a selected program index marks the selection,
        /// a change in available programs, state or mix-in state marks a full refresh, and any
        /// other property only refreshes the add-favorite command. Because work is recorded as bits
        /// and cleared before it runs, several changes that arrive before the deferred part runs
        /// can share one refresh: if both sides report SelectedProgramIndex, the first continuation
        /// runs ReflectSelectedItem once and the second finds the bit already cleared.
        /// </summary>
        private async void HandleHearingInstrumentPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IHearingInstrument.SelectedProgramIndex))
            {
                toDo |= DirtyFlag.SelectedProgram;
            }
            else if (e.PropertyName == nameof(IHearingInstrument.AvailableProgramsVersion)
                || e.PropertyName == nameof(IHearingInstrument.State)
                || e.PropertyName == nameof(IHearingInstrument.MixInState))
            {
                toDo |= DirtyFlag.Full;
            }
            else
            {
                toDo |= DirtyFlag.ResetCanExecuteChanged;
            }

            // Defers the work so that further property changes queued on the main thread can add
            // their bits first.
            await Task.Yield();

            if (toDo.HasFlag(DirtyFlag.Full))
            {
                toDo &= ~DirtyFlag.Full;
                ReflectState();
            }

            if (toDo.HasFlag(DirtyFlag.SelectedProgram))
            {
                toDo &= ~DirtyFlag.SelectedProgram;
                ReflectSelectedItem();
            }

            if (toDo.HasFlag(DirtyFlag.ResetCanExecuteChanged))
            {
                toDo &= ~DirtyFlag.ResetCanExecuteChanged;
                AddFavoriteCommand.RaiseCanExecuteChanged();
            }
        }

        #region Menu things
        /// <summary>
        /// Both edit-mode commands read IsInEditMode, so each is available only in the opposite
        /// mode of the other.
        /// </summary>
        private bool CanGotoEditMode() => !IsInEditMode;

        private void GotoEditMode() => IsInEditMode = true;

        private bool CanExitEditMode() => IsInEditMode;

        private void ExitEditMode() => IsInEditMode = false;

        private bool CanClose() => true;

        /// <summary>
        /// Only leaves edit mode; hiding the overview is done by the header button through
        /// CloseProgramOverview.
        /// </summary>
        private void Close()
        {
            IsInEditMode = false;
        }

        /// <summary>
        /// Opens favorite details by id, with fromOverview set as in SelectProgramItem's edit path.
        /// </summary>
        private void ShowEditFavorite(int favoriteId)
        {
            ShowViewModel<FavoritesDetailsViewModel>(new { favoriteId = favoriteId, fromOverview = true });
        }
        #endregion
    }

    /// <summary>
    /// Presentation hint carrying the view model a presenter should refresh, set once in the
    /// constructor.
    /// </summary>
    public class RefreshViewModelPresentationHint : MvxPresentationHint
    {
        public RefreshViewModelPresentationHint(IMvxViewModel viewModelToRefresh)
        {
            ViewModelToRefresh = viewModelToRefresh;
        }
        public IMvxViewModel ViewModelToRefresh { get; private set; }
    }
}

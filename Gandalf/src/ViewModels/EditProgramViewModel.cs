/*
 * Lets the user rename one hearing-instrument program. Init looks the program up by index through
 * the program manager and passes it to SetModelOnMvxStart. After that, Name edits go straight into
 * Model, and HasChanges compares them with OriginalModel. Every change to Name or ShortcutChanged
 * asks the save command to re-query CanExecute, which runs IsValid and HasChanges, so validation
 * also refreshes ErrorLabel as the user types. Saving trims the name, writes it to the current
 * hearing system, runs the base save, raises SaveComplete and records a tracking event before the
 * view closes.
 */
using System;
using System.Linq;
using Common;
using Gandalf.Classes;
using Gandalf.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using System.Globalization;
using Model;

namespace Gandalf.ViewModels
{
    public class EditProgramViewModel : AbstractEditViewModel<ProgramInformation>
    {
        #region Member variables

        /// <summary>
        /// Index given to Init and cast to ProgramIndex for the program manager lookup.
        /// </summary>
        private ushort _programIndex;
        private IProgramManager _programManager;
        private readonly CyveZo.App.Tracking.ITracker _tracker;

        /// <summary>
        /// Backing field for ShortcutChanged; it counts as a pending change in HasChanges even when
        /// the name is unchanged.
        /// </summary>
        private bool _shortcutChanged;

        #endregion

        #region ViewModel properties

        /// <summary>
        /// Header of the Settings view
        /// </summary>
        public HeaderViewModel Header { get; set; }

        public GNColor PageBackgroundColor { get; private set; }

        public IconViewModel ClearTextIcon { get; set; }

        public GNColor CardViewBackgroundColor { get; } = SharedThemeManager.LightTheme.Background3;

        #endregion

        #region Coinstructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="programManager">Gandalf program manager</param>
        /// <param name="tracker">Tracker</param>
        public EditProgramViewModel(IProgramManager programManager, CyveZo.App.Tracking.ITracker tracker)
        {
            _programManager = programManager;
            _tracker = tracker;
            // Cancel never calls SaveChanges; it closes and then reports a Back action with
            // placeholder values for the name fields.
            CancelCommand = new MvxCommand(() => 
            {
                Close(this);
                
                _tracker.ProgramEditEvent().Edited(this.Model.EnvironmentId, (uint)this.Model.Index, false, ProgramEditAction.Back, "N/A","N/A", "ProgramOverview");
            });
            // CanExecuteSaveCommand is re-evaluated each time RaiseCanExecuteChanged is called
            // from Name or ShortcutChanged, which keeps the header's save button in step with
            // validation.
            SaveCommand = new MvxCommand(DoSaveCommand, CanExecuteSaveCommand);
            Header = HeaderViewModelFactory.CreateSaveHeader(new StringsIds("EditProgramHeaderTitle"), ColorStyles.Light, SaveCommand, CancelCommand);

            // Set the page background and text fields colors
            PageBackgroundColor = SharedThemeManager.LightTheme.Background;
            ClearTextIcon = new IconViewModel()
            {
                IconName = "icon_edit_delete_s",
                NormalColor = SharedThemeManager.LightTheme.Element
            };

            ErrorLabel = new LabelViewModel()
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.SmartButtonActiveCenter,
                NormalColor = SharedThemeManager.LightTheme.Brand,
            };

            ErrorLabel.NormalColor = SharedThemeManager.LightTheme.Brand;
            // Starts as a single space rather than no text; IsValid later replaces it with an
            // empty StringsIds or an error string.
            ErrorLabel.Text = new StringsIds(null, " ");
        }

        /// <summary>
        /// Managed code should call this method, to initialise the program viewmodel instance.
        /// </summary>
        public void Init(ushort programIndex)
        {
            _programIndex = programIndex;
            // Init must run before Name, Index or either command is used, since they all read
            // Model, which is set from this lookup.
            ProgramInformation programInformation = _programManager.GetProgram((ProgramIndex)_programIndex);
            SetModelOnMvxStart(programInformation);
        }

        #endregion

        #region Events

        public event EventHandler SaveComplete;

        private void OnSaveComplete()
        {
            SaveComplete.Raise(this, EventArgs.Empty);
        }

        #endregion        

        #region Editable Program properties

        public string Name
        {
            get { return Model.NameHi; }
            set
            {
                if (Model.NameHi == value)
                {
                    return;
                }

                // Typing only whitespace into an already empty name is refused. The value is not
                // stored, but PropertyChanged is still raised so the bound field re-reads the
                // empty name and drops the typed spaces.
                if (Model.NameHi == string.Empty && string.IsNullOrWhiteSpace(value))
                {
                    RaisePropertyChanged(() => Name);
                    return;
                }

                Model.NameHi = value;
                RaisePropertyChanged(() => Name);

                // Re-runs CanExecuteSaveCommand, which also updates ErrorLabel through IsValid.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ShortcutChanged
        {
            get
            {
                return _shortcutChanged;
            }
            set
            {
                if (value != _shortcutChanged)
                {
                    _shortcutChanged = value;
                    RaisePropertyChanged(() => ShortcutChanged);
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string ImageName
        {
            get { return Model.IconLarge; }
        }

        public GNColor ImageColor
        {
            get { return SharedThemeManager.LightTheme.Element; }
        }


        public LabelViewModel ErrorLabel { get; set; }

        #region Read only properties

        public ushort Index
        {
            get { return Model.Index; }
        }

        #endregion


        #region Command properties

        /// <summary>
        /// Cancel command
        /// </summary>
        public MvxCommand CancelCommand { get; private set; }

        /// <summary>
        /// Save command
        /// </summary>
        public MvxCommand SaveCommand { get; private set; }

        #endregion

        #endregion


        #region Public methods

        /// <summary>
        /// Checks run in a fixed order, and the first one that fails decides the result and the
        /// error text. Failures that set no text leave the previous ErrorLabel text in place.
        /// </summary>
        public bool IsValid()
        {
            // An unchanged name is valid even if it would fail the later rules, and any error text
            // is cleared.
            if (Name == OriginalModel.NameHi)
            {
                ErrorLabel.Text = new StringsIds();
                return true;
            }
            
            // Leading or trailing whitespace makes the name invalid without setting an error
            // message.
            if (Name != Name.Trim())
            {
                return false;
            }

            var hearingModel = GetHearingModel();
            // Nothing can be saved while the hearing system is not fully connected, since
            // SaveChanges writes the name to it.
            if (!hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
            {
                return false;
            }

            // Length is counted in text elements, so a letter with a combining accent counts once.
            // For example, "Ab" has 2 elements and is too short, while 11 elements is the longest
            // that passes the next check.
            if (isNameTooShort())
            {
                ErrorLabel.Text = new StringsIds("EditProgramInfoShortNameError");
                return false;
            }

            if (IsNameTooLong())
            {
                ErrorLabel.Text = new StringsIds("EditProgramInfoLongNameError");
                return false;
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                ErrorLabel.Text = new StringsIds("EditProgramInfoEmptyNameError");
                return false;
            }

            var hearingInstrument = hearingModel.CurrentHearingSystem.GetConnectedHearingInstrument();
            // Compares case-insensitively against every fitted and streaming program name on the
            // connected instrument, so "Music" and "MUSIC" collide.
            var isValid = !hearingInstrument.FittedPrograms.Any(x => StringComparer.OrdinalIgnoreCase.Compare(x.Name, Name) == 0) &&
                !hearingInstrument.StreamingPrograms.Any(x => StringComparer.OrdinalIgnoreCase.Compare(x.Name, Name) == 0);
            if (!isValid)
            {
                ErrorLabel.Text = new StringsIds("EditProgramInfoSameNameError");
                return isValid;
            }

            ErrorLabel.Text = new StringsIds();
            return isValid;
        }
        private bool isNameTooShort()
        {
            return StringInfo.ParseCombiningCharacters(Name.Trim()).Count() < 3;
        }

        private bool IsNameTooLong()
        {
            return StringInfo.ParseCombiningCharacters(Name).Count() > 11;
        }

        /// <summary>
        /// Called on each CanExecute query. As a side effect it updates ErrorLabel through IsValid.
        /// </summary>
        private bool CanExecuteSaveCommand()
        {
            return IsValid() && HasChanges();
        }

        private void DoSaveCommand()
        {
            SaveChanges();

            Close(this);
        }

        #endregion

        #region Abstract edit viewmodel overrides

        /// <summary>
        /// ShortcutChanged alone is enough to enable saving when the name is unchanged.
        /// </summary>
        public bool HasChanges()
        {
            return ((Name != OriginalModel.NameHi) || ShortcutChanged);
        }

        public override void SaveChanges()
        {
            var hearingModel = GetHearingModel();

            // Ensure name of program is without surrounding spaces
            Model.NameHi = Model.NameHi.Trim();

            // Store new name
            hearingModel.CurrentHearingSystem.SetProgramName(Model.NameHi, (ProgramIndex)Model.Index);

            // The base save runs after the hearing system already holds the trimmed name.
            // SaveComplete subscribers are notified only after both steps.
            base.SaveChanges();

            OnSaveComplete();
            
            // Reports a Rename action carrying the trimmed name.
            _tracker.ProgramEditEvent().Edited(this.Model.EnvironmentId, (uint)this.Model.Index, false, ProgramEditAction.Rename, this.Model.NameHi, "N/A", "ProgramOverview");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolved from the Mvx singleton registry on each call rather than injected.
        /// </summary>
        static Model.IHearingModel GetHearingModel()
        {
            return Mvx.GetSingleton<Model.IHearingModel>();
        }
        #endregion
    }
}

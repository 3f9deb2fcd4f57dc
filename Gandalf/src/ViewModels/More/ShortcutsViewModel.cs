/*
 * Builds a menu that lists, for each program and for muting and unmuting, whether a spoken
 * shortcut already exists. ShortcutsViewModel puts the groups together when it is initialised from
 * its bundle, asking the shortcut manager which kinds of shortcut it handles. The static extension
 * methods turn program definitions or the two mute states into item groups. Each item is a
 * ShortcutViewModel subclass that knows how to look up its own shortcut. UpdateMenu then asks
 * every item to fetch its shortcut and show either its phrase or an add icon.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Terms;

namespace Gandalf.ViewModels.More
{
    public class ShortcutsViewModel : MvxViewModel
    {
        // MARK: Service dependencies

        private readonly ProgramManager _programManager;
        private readonly Managers.AIAssistantManager.IAIShortcutManager _shortcutManager;
        private readonly CyveZo.App.Tracking.ITracker _tracker;

        // MARK: Properties 

        private MenuViewModel _menu;
        public MenuViewModel Menu
        {
            get { return _menu; }
            set { this.SetProperty(ref _menu, value); }
        }

        // MARK: Init 

        public ShortcutsViewModel(ProgramManager programManager, Managers.AIAssistantManager.IAIShortcutManager shortcutManager, CyveZo.App.Tracking.ITracker tracker)
        {
            // Each dependency is checked here, so a null argument fails at construction with
            // ArgumentNullException instead of later inside RebuildMenu or UpdateMenu.
            this._programManager = programManager ?? throw new ArgumentNullException(nameof(programManager));
            this._shortcutManager = shortcutManager ?? throw new ArgumentNullException(nameof(shortcutManager));
            this._tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
        }

        // MARK: - Initialisation

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);

            // The menu is built only after the base bundle handling has run, so bindings see a
            // complete Menu on first display.
            RebuildMenu();
        }

        // MARK: - Menu model

        public void RebuildMenu()
        {
            // A new MenuViewModel replaces the whole menu on every call, so calling RebuildMenu
            // again drops every earlier group and item rather than merging into them.
            this.Menu = new MenuViewModel(this._tracker)
            {
                Groups = new ObservableCollection<MenuItemGroupViewModel>(),
            };

            // Group order is fixed: manual programs, then streamers, then favorites. Each
            // AddProgramSection returns the same collection, which lets the calls chain, and a
            // section with no matching programs adds no group.
            if (this._shortcutManager.HandlesProgramChangeShortcuts)
            {
                Menu.Groups
                    .AddProgramSection(this._programManager, "ProgOverviewSectionHeaderPrograms", this._programManager.IsManualProgram)
                    .AddProgramSection(this._programManager, "ProgOverviewSectionHeaderStreamers", this._programManager.IsStreamerProgram)
                    .AddProgramSection(this._programManager, "ProgOverviewSectionHeaderFavorites", this._programManager.IsFavorite);
            }

            // The mute group is appended after any program groups.
            if (this._shortcutManager.HandlesVolumeShortcuts)
            {
                Menu.Groups
                    .AddToggleMuteSection("SiriSuggestionMute");
            }

            // Called last, once every group exists, so each new item gets its shortcut state
            // filled in.
            UpdateMenu();
        }

        /// <summary>
        /// Can be called on its own to refresh the phrases after shortcuts change, without
        /// rebuilding the groups.
        /// </summary>
        public void UpdateMenu()
        {
            foreach (var group in this._menu.Groups)
            {
                // OfType skips any items that are not ShortcutViewModel instances, so only
                // shortcut entries are queried.
                foreach (var shortcutViewModel in group.Items.OfType<ShortcutViewModel>())
                {
                    // The returned task is not awaited. The loop starts every lookup, and each
                    // item's label and icon change whenever its own lookup finishes.
                    shortcutViewModel.UpdateState(this._shortcutManager);
                }
            }
        }
    }

    static class ObservableExtensions
    {
        // MARK: - Sectioned menu extensions

        public static ObservableCollection<MenuItemGroupViewModel> AddProgramSection(this ObservableCollection<MenuItemGroupViewModel> groups, IProgramManager programManager, string title, Func<ProgramInformation, bool> query)
        {
            // This is a deferred LINQ query. Nothing runs until Any() below enumerates it, and the
            // collection constructor then enumerates it again, so query and the view model
            // creation run twice. The stored items are the second set.
            var section = from pi in programManager.AvailableProgramDefinitions
                          where query(pi)
                          select new ProgramShortcutViewModel(typeof(AboutViewModel))
                          {
                              Text = new StringsIds(UITestIDs.AIAssistantShortcutName, pi.NameHi),
                              ProgramInformation = pi,
                              Icon = new IconViewModel { IconName = pi.IconExtraSmall, NormalColor = SharedThemeManager.LightTheme.Element },
                              AccessoryType = MenuItemAccessoryType.None
                          };

            // When no program passes query, no group is added, so empty headers never appear.
            if (section.Any())
            {
                groups.Add(new MenuItemGroupViewModel()
                {
                    HeaderText = new StringsIds(title),
                    Items = new ObservableCollection<MenuSimpleItemViewModel>(section)
                });
            }

            return groups;
        }

        public static ObservableCollection<MenuItemGroupViewModel> AddToggleMuteSection(this ObservableCollection<MenuItemGroupViewModel> groups, string title)
        {
            // Produces exactly two items, mute first and then unmute. The array is fixed, so the
            // Any() check below always passes and this group is always added.
            var items = from muted in new[] { true, false }
                        select new ToggleMuteShortcutViewModel(typeof(AboutViewModel))
                        {
                            // The muted flag chooses both the title string id and the icon name
                            // for each of the two items.
                            Text = new StringsIds(muted ? "SiriToggelMuteShortcutTitleMute" : "SiriToggelMuteShortcutTitleUnmute"),
                            Muted = muted,
                            Icon = new IconViewModel { IconName = muted ? "prg_mute_xs" : "prg_unmute_xs", NormalColor = SharedThemeManager.LightTheme.Element },
                            AccessoryType = MenuItemAccessoryType.None
                        };

            if (items.Any())
            {
                groups.Add(new MenuItemGroupViewModel()
                {
                    HeaderText = new StringsIds(title),
                    Items = new ObservableCollection<MenuSimpleItemViewModel>(items)
                });
            }

            return groups;
        }
    }

    // MARK: - ViewModels

    public abstract class ShortcutViewModel : MenuItemViewModel
    {
        /// <summary>
        /// These are set up in the constructor and changed in place by UpdateState. Because the
        /// setters are not used there, bindings keep pointing at the same label and icon objects.
        /// </summary>
        protected LabelViewModel _shortcutLabel;
        protected IconViewModel _addIcon;
        protected MvvmCross.Core.ViewModels.IMvxCommand _selectedCommand;

        public ShortcutViewModel(Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
        {
            this._shortcutLabel = new LabelViewModel
            {
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Button2,
                Text = new StringsIds(UITestIDs.AIAssistantShortcutPhrase, "")
            };

            // The icon starts with an empty name. It only gets its plus glyph once UpdateState
            // finds no phrase.
            this._addIcon = new IconViewModel { NormalColor = SharedThemeManager.LightTheme.Brand, IconName = "" };
        }

        #region - Properties 

        public LabelViewModel ShortcutLabel
        {
            get { return _shortcutLabel; }
            set { SetProperty(ref _shortcutLabel, value, "ShortcutLabel"); }
        }

        public IconViewModel AddIcon
        {
            get { return _addIcon; }
            set { this.SetProperty(ref _addIcon, value, "AddIcon"); }
        }

        public MvvmCross.Core.ViewModels.IMvxCommand SelectedCommand
        {
            get { return this._selectedCommand; }
            set { base.SetProperty(ref this._selectedCommand, value, "SelectedCommand"); }
        }

        #endregion - Properties 

        /// <summary>
        /// Subclasses supply the lookup here. ProgramShortcutViewModel searches by its
        /// ProgramInformation, and ToggleMuteShortcutViewModel searches by its Muted flag.
        /// </summary>
        protected abstract Task<Managers.AIAssistantManager.IAIShortcut> GetShortcut(Managers.AIAssistantManager.IAIShortcutManager manager);

        public async Task UpdateState(Managers.AIAssistantManager.IAIShortcutManager manager)
        {
            var shortcut = await GetShortcut(manager);

            // A null shortcut and a shortcut with an empty or null phrase are treated the same:
            // both count as having no shortcut yet.
            if (string.IsNullOrEmpty(shortcut?.Phrase))
            {
                // Not found, show add button

                this._addIcon.IconName = "icon_plus_s";
                // In the missing case the add icon is enabled and the phrase label is cleared.
                this._addIcon.Enabled = true;
                this._shortcutLabel.Text = new StringsIds(UITestIDs.AIAssistantShortcutPhrase, "");
            }
            else
            {
                // Hide add button

                this._addIcon.IconName = "";
                this._addIcon.Enabled = false;
                // The phrase is wrapped in double quotes for display. For example, a phrase of
                // Mute appears as "Mute".
                this._shortcutLabel.Text = new StringsIds(UITestIDs.AIAssistantShortcutPhrase, $"\"{shortcut.Phrase}\"");
            }
        }
    }

    public class ProgramShortcutViewModel : ShortcutViewModel
    {
        protected ProgramInformation _programInformation;

        // MARK: Init 

        public ProgramShortcutViewModel(Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
        {
        }

        #region - Properties 

        public ProgramInformation ProgramInformation
        {
            get { return _programInformation; }
            set { this.SetProperty(ref _programInformation, value, "ProgramInformation"); }
        }

        #endregion - Properties 

        protected override async Task<Managers.AIAssistantManager.IAIShortcut> GetShortcut(Managers.AIAssistantManager.IAIShortcutManager manager)
        {
            // This reads the ProgramInformation property set by AddProgramSection. If it is never
            // assigned, a null value is passed to the manager.
            return await manager.GetShortcutForProgramInformation(this.ProgramInformation);
        }
    }

    public class ToggleMuteShortcutViewModel : ShortcutViewModel
    {
        protected bool _muted;

        public ToggleMuteShortcutViewModel(Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
        {
        }

        #region - Properties 

        public bool Muted
        {
            get { return this._muted; }
            set { base.SetProperty(ref this._muted, value, "Muted"); }
        }

        #endregion - Properties 

        protected override async Task<Managers.AIAssistantManager.IAIShortcut> GetShortcut(Managers.AIAssistantManager.IAIShortcutManager manager)
        {
            // The mute state stored by AddToggleMuteSection decides whether the manager is asked
            // for the mute shortcut or the unmute shortcut.
            return await manager.GetShortcutForToggleMute(this._muted);
        }
    }
}

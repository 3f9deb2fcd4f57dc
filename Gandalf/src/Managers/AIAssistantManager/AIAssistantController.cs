/*
 * Bridges hearing-system state and the assistant manager in both directions. Requests from the
 * manager, such as a program change or mute, become queued commands in the command manager.
 * Device-side changes go back through the manager's optional program and volume capabilities, each
 * through its own DelayedAction with a configurable delay. These changes are the program
 * selection, the list of available programs and the microphone mute state. Subscriptions are
 * renewed whenever the hearing system changes, and the mute and program baselines are reset at the
 * same time.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Model;
using Model.Helpers;

namespace Gandalf.Managers.AIAssistantManager
{
    /// <inheritdoc></inheritdoc>
    public class AIAssistantController : IAIAssistantController
    {
        private readonly IAIAssistantManager _aiAssistantManager;
        private readonly IHearingModel _hearingModel;
        private readonly IProgramManager _programManager;
        private readonly IAIAssistantCommandManager _aiAssistantCommandManager;

        /// <summary>
        /// Last mute state recorded for the whole system; it flips only when every connected
        /// instrument agrees.
        /// </summary>
        private bool _isMuted;
        private ulong _programIdentifier;
        /// <summary>
        /// Marker meaning no program has been seen since the system was registered; the first
        /// selection only sets a baseline and is not reported.
        /// </summary>
        private readonly ulong _programIdentifierUnassigned = ulong.MaxValue;

        private readonly DelayedAction _delayedActionProgramChanged = new DelayedAction();
        private readonly DelayedAction _delayedActionProgramsUpdated = new DelayedAction();
        private readonly DelayedAction _delayedActionMuteToggled = new DelayedAction();
        /// <summary>
        /// The internal setters let code in the same assembly change these delays.
        /// </summary>
        internal TimeSpan DeferredProgramChanged { get; set; } = TimeSpan.FromSeconds(5);
        internal TimeSpan DeferredProgramsUpdated { get; set; } = TimeSpan.FromSeconds(5);
        internal TimeSpan DeferredMuteToggled { get; set; } = TimeSpan.FromSeconds(2);


        /// <inheritdoc></inheritdoc>
        public AIAssistantController(IAIAssistantManager aiAssistantManager, IHearingModel hearingModel, IProgramManager programManager, IAIAssistantCommandManager aiAssistantCommandManager)
        {
            _aiAssistantManager = aiAssistantManager ?? throw new ArgumentNullException(nameof(aiAssistantManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _programManager = programManager ?? throw new ArgumentNullException(nameof(programManager));
            _aiAssistantCommandManager = aiAssistantCommandManager ?? throw new ArgumentNullException(nameof(aiAssistantCommandManager));

            _aiAssistantManager.AuthorizationChanged += AssistantManager_AuthorizationChanged;

            // Program and volume support are optional capabilities of the manager; handlers are
            // attached only for the interfaces it implements.
            if (_aiAssistantManager is IAIAssistantManagerPrograms aiAssistantManagerPrograms)
            {
                aiAssistantManagerPrograms.ChangeProgram += AssistantManager_ChangeProgram;
            }

            if (_aiAssistantManager is IAIAssistantManagerVolume aiAssistantManagerVolume)
            {
                aiAssistantManagerVolume.Muted += AssistantManagerVolume_Muted;
            }

            hearingModel.HearingSystemChanged += HearingModel_HearingSystemChanged;
            RegisterHearingsystem(hearingModel.CurrentHearingSystem);

            _programManager.ProgramSelectionChanged += ProgramManager_ProgramSelectionChanged;
            _programManager.AvailableProgramCollectionChanged += ProgramManager_AvailableProgramCollectionChanged;
            _programManager.AvailableProgramDefinitions.CollectionChanged += ProgramManager_AvailableProgramDefinitions_CollectionChanged;
        }

        private void AssistantManager_AuthorizationChanged(object sender, EventArgs e)
        {
            // A change of authorization pushes the full program list without delay.
            RegisterProgramsUpdated(_programManager.AvailableProgramDefinitions, immediately: true);
        }

        private void AssistantManager_ChangeProgram(object sender, ChangeProgramEventArgs e)
        {
            _aiAssistantCommandManager.AddCommandChangeProgram(e.ProgramIndex, e.ProgramName, e.FavoriteId);
        }

        private void AssistantManagerVolume_Muted(object sender, MutedEventArgs e)
        {
            _aiAssistantCommandManager.AddCommandMute(e.Muted);
        }

        private void HearingModel_HearingSystemChanged(object sender, HearingSystemChangedEventArgs e)
        {
            UnregisterHearingsystem(e.OldSystem);
            RegisterHearingsystem(e.NewSystem);
        }

        private void HearingInstrument_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only microphone volume changes matter. One instrument turning muted flips the state
            // only when all connected instruments are muted, and unmuting works the same way. So
            // two instruments muting one after the other are reported once, after the second.
            if (e.PropertyName == nameof(IHearingInstrument.MicrophoneVolume) &&
               sender is IHearingInstrument hi)
            {
                if (hi.MicrophoneVolume.Muted && !_isMuted)
                {
                    if (IsHearingSystemMuted(_hearingModel.CurrentHearingSystem))
                    {
                        _isMuted = true;
                        RegisterHearingSystemMuted(_hearingModel.CurrentHearingSystem, immediately: false);
                    }
                }
                else if (!hi.MicrophoneVolume.Muted && _isMuted)
                {
                    if (IsHearingSystemUnmuted(_hearingModel.CurrentHearingSystem))
                    {
                        _isMuted = false;
                        RegisterHearingSystemUnmuted(_hearingModel.CurrentHearingSystem, immediately: false);
                    }
                }
            }
        }

        private void ProgramManager_ProgramSelectionChanged(object sender, EventArgs e)
        {
            // Nothing is compared while the instruments are in two different programs or any
            // instrument is still connecting.
            if (_programManager.IsHiInTwoDifferentPrograms()) return;
            if (_hearingModel.CurrentHearingSystem.AnyConnectingHearingInstruments()) return;

            var programInformation = GetAvailableProgramInformation();

            var programIdentifier = GetProgramIdentifier(programInformation);

            // Example: after registration, a first selection of index 2 only records its
            // identifier; a later switch to index 3 differs and is reported after
            // DeferredProgramChanged.
            if (_programIdentifier == _programIdentifierUnassigned)
            {
                _programIdentifier = programIdentifier;
            }
            else if (_programIdentifier != programIdentifier)
            {
                _programIdentifier = programIdentifier;
                RegisterProgramChanged(programInformation);
            }
        }

        private void ProgramManager_AvailableProgramCollectionChanged(object sender, System.EventArgs e)
        {
            // Attaches the item-level handler to the collection the program manager now exposes,
            // then reports the new list after the delay.
            _programManager.AvailableProgramDefinitions.CollectionChanged += ProgramManager_AvailableProgramDefinitions_CollectionChanged;
            RegisterProgramsUpdated(_programManager.AvailableProgramDefinitions, immediately: false);
        }

        private void ProgramManager_AvailableProgramDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adds or removes whose items all carry a favourite are reported at once. Any other
            // change, including Replace, Move and Reset, waits for DeferredProgramsUpdated.
            var allAddedItemsHaveFavorite = false;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                allAddedItemsHaveFavorite = e.NewItems.Cast<ProgramInformation>().All(pi => pi?.Favorite != null);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                allAddedItemsHaveFavorite = e.OldItems.Cast<ProgramInformation>().All(pi => pi?.Favorite != null);
            }

            RegisterProgramsUpdated(_programManager.AvailableProgramDefinitions, immediately: allAddedItemsHaveFavorite);
        }

        private bool RegisterProgramChanged(ProgramInformation programInformation)
        {
            if (_aiAssistantManager is IAIAssistantManagerPrograms assistantManager)
            {
                // The lambda captures this programInformation, so the report carries the program
                // seen at the moment of the change.
                _delayedActionProgramChanged.ExecuteDeferred(DeferredProgramChanged, async () =>
                {
                    await assistantManager.RegisterProgramChanged(programInformation);
                });
                return true;
            }

            return false;
        }

        private bool RegisterProgramsUpdated(System.Collections.Generic.IList<ProgramInformation> programInformations, bool immediately)
        {
            if (_aiAssistantManager is IAIAssistantManagerPrograms assistantManager)
            {
                // An immediate report uses TimeSpan.Zero, so it still goes through the same
                // DelayedAction as a delayed one.
                var delay = immediately ? TimeSpan.Zero : DeferredProgramsUpdated;
                _delayedActionProgramsUpdated.ExecuteDeferred(delay, async () =>
                {
                    await assistantManager.RegisterProgramsUpdated(programInformations);
                });
                return true;
            }

            return false;
        }

        private bool RegisterHearingSystemMuted(IHearingSystem hearingSystem, bool immediately)
        {
            if (_aiAssistantManager is IAIAssistantManagerVolume assistantManager)
            {
                var delay = immediately ? TimeSpan.Zero : DeferredMuteToggled;
                _delayedActionMuteToggled.ExecuteDelayed(delay, async () =>
                {
                    // The flag is read when the action runs, not when it is scheduled. If the
                    // system was unmuted again within DeferredMuteToggled, the muted report is
                    // dropped.
                    if (_isMuted)
                    {
                        await assistantManager.RegisterHearingSystemMuted(hearingSystem);
                    }
                });
                return true;
            }

            return false;
        }

        private bool RegisterHearingSystemUnmuted(IHearingSystem hearingSystem, bool immediately)
        {
            if (_aiAssistantManager is IAIAssistantManagerVolume assistantManager)
            {
                var delay = immediately ? TimeSpan.Zero : DeferredMuteToggled;
                _delayedActionMuteToggled.ExecuteDelayed(delay, async () =>
                {
                    // Mirrors the muted case: the report is skipped if the system was muted again
                    // before the action ran.
                    if (!_isMuted)
                    {
                        await assistantManager.RegisterHearingSystemUnmuted(hearingSystem);
                    }
                });
                return true;
            }

            return false;
        }

        private void RegisterHearingsystem(IHearingSystem hearingSystem)
        {
            // An empty program list is not reported on registration.
            if (_programManager.AvailableProgramDefinitions.Any())
            {
                RegisterProgramsUpdated(_programManager.AvailableProgramDefinitions, immediately: true);
            }

            foreach (var hearingInstrument in hearingSystem.HearingInstruments)
            {
                hearingInstrument.PropertyChanged += HearingInstrument_PropertyChanged;
            }

            // Re-reads the mute baseline and resets the program baseline, so the first selection
            // on the new system is not reported as a change.
            _isMuted = IsHearingSystemMuted(hearingSystem);

            _programIdentifier = _programIdentifierUnassigned;
        }

        private void UnregisterHearingsystem(IHearingSystem hearingSystem)
        {
            foreach (var hearingInstrument in hearingSystem.HearingInstruments)
            {
                hearingInstrument.PropertyChanged -= HearingInstrument_PropertyChanged;
            }
        }

        private bool IsHearingSystemMuted(IHearingSystem hearingSystem)
        {
            var hearingInstruments = hearingSystem.GetConnectedHearingInstruments();
            // With no connected instruments the system counts as neither muted nor unmuted, so no
            // mute state change can be recorded.
            if (!hearingInstruments.Any()) return false;
            return hearingInstruments.All(hi => hi.MicrophoneVolume.Muted);
        }

        private bool IsHearingSystemUnmuted(IHearingSystem hearingSystem)
        {
            var hearingInstruments = hearingSystem.GetConnectedHearingInstruments();
            if (!hearingInstruments.Any()) return false;
            return hearingInstruments.All(hi => !hi.MicrophoneVolume.Muted);
        }

        private ProgramInformation GetAvailableProgramInformation()
        {
            // A binaural system reports the right side's program; any other configuration uses the
            // left side.
            if (_hearingModel.CurrentHearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.BinauralHearingInstruments)
            {
                return _programManager.AvailableProgramInformationRight;
            }

            return _programManager.AvailableProgramInformationLeft;
        }

        private ulong GetProgramIdentifier(ProgramInformation programInformation)
        {
            // Packs the index from bit 16 up and the favourite id plus one below it, so "no
            // favourite" (0) differs from favourite id 0 (1). Example: index 3 with favourite id 4
            // gives (3 << 16) | 5 = 196613, while index 3 without a favourite gives 196608.
            ulong index = programInformation.Index;
            ulong favorite = 0;
            if (programInformation.Favorite != null) favorite = (ulong)programInformation.Favorite.Id + 1;
            return (index << 16) | favorite;
        }
    }
}

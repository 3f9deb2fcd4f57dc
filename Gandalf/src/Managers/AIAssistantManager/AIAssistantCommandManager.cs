/*
 * Holds pending assistant commands and retries them whenever something happens that could unblock
 * them. Commands are keyed by their runtime type, so at most one command of each kind is pending
 * and a newer one replaces the older. Each new command, each property change on an instrument of
 * the current system and each program selection change triggers a pass. That pass calls Execute on
 * every pending command and removes those that report true.
 */
using System;
using System.Collections.Concurrent;
using Gandalf.Managers.VolumeManager;
using Model;

namespace Gandalf.Managers.AIAssistantManager
{
    /// <inheritdoc />
    public class AIAssistantCommandManager : IAIAssistantCommandManager
    {
        private readonly ConcurrentDictionary<Type, IAIAssistantCommand> _commands;
        private readonly IHearingModel _hearingModel;
        private readonly IProgramManager _programManager;
        private readonly IVolumeManager _volumeManager;

        /// <inheritdoc />
        public AIAssistantCommandManager(IHearingModel hearingModel, IProgramManager programManager, IVolumeManager volumeManager)
        {
            _commands = new ConcurrentDictionary<Type, IAIAssistantCommand>();
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _programManager = programManager ?? throw new ArgumentNullException(nameof(programManager));
            _volumeManager = volumeManager ?? throw new ArgumentNullException(nameof(volumeManager));

            // Re-registering on each system change detaches the property handlers from the old
            // system's instruments and attaches them to the new one's.
            hearingModel.HearingSystemChanged += HearingModel_HearingSystemChanged;
            RegisterHearingsystem(hearingModel.CurrentHearingSystem);

            _programManager.ProgramSelectionChanged += ProgramManager_ProgramSelectionChanged;
        }

        /// <inheritdoc />
        public void AddCommand(IAIAssistantCommand command)
        {
            // Replaces any pending command of the same type, so a newer mute request overrides an
            // earlier one that is still waiting. It then tries to run all pending commands at
            // once.
            _commands.AddOrUpdate(command.GetType(), command, (t, c) => command);
            Execute();
        }

        /// <inheritdoc />
        public IAIAssistantCommand AddCommandChangeProgram(ushort programIndex, string programName, int? favoriteId)
        {
            var command = new AIAssistantCommandChangeProgram(_hearingModel, _programManager, programIndex, programName, favoriteId);
            AddCommand(command);
            return command;
        }

        /// <inheritdoc />
        public IAIAssistantCommand AddCommandMute(bool mute)
        {
            var command = new AIAssistantCommandMute(_hearingModel, _volumeManager, mute);
            AddCommand(command);
            return command;
        }

        private void HearingModel_HearingSystemChanged(object sender, HearingSystemChangedEventArgs e)
        {
            UnregisterHearingsystem(e.OldSystem);
            RegisterHearingsystem(e.NewSystem);
        }

        private void HearingInstrument_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Execute();
        }

        private void ProgramManager_ProgramSelectionChanged(object sender, EventArgs e)
        {
            Execute();
        }

        private void RegisterHearingsystem(IHearingSystem hearingSystem)
        {
            foreach (var hearingInstrument in hearingSystem.HearingInstruments)
            {
                hearingInstrument.PropertyChanged += HearingInstrument_PropertyChanged;
            }
        }

        private void UnregisterHearingsystem(IHearingSystem hearingSystem)
        {
            foreach (var hearingInstrument in hearingSystem.HearingInstruments)
            {
                hearingInstrument.PropertyChanged -= HearingInstrument_PropertyChanged;
            }
        }


        private void Execute()
        {
            // Keys returns a snapshot, so removing entries during the loop is allowed, and
            // TryGetValue skips a key that was removed in the meantime. Commands that return false
            // (Later) stay for the next pass.
            foreach (var type in _commands.Keys)
            {
                if (_commands.TryGetValue(type, out var command) && command.Execute())
                {
                    _commands.TryRemove(type, out command);
                }
            }
        }
    }
}

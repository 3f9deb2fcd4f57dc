/*
 * Command that switches the hearing instruments to a requested program once the base class allows
 * it, starting with a 5 s Timeout.
 */
using System;
using System.Linq;
using Model;

namespace Gandalf.Managers.AIAssistantManager
{
    public class AIAssistantCommandChangeProgram : AIAssistantCommandEx
    {
        private readonly IProgramManager _programManager;
        private readonly ushort _programIndex;
        private readonly string _programName;
        private readonly int? _favoriteId;

        /// <inheritdoc />
        public AIAssistantCommandChangeProgram(IHearingModel hearingModel, IProgramManager programManager, ushort programIndex, string programName, int? favoriteId)
            : base(hearingModel, TimeSpan.FromSeconds(5))
        {
            _programManager = programManager ?? throw new ArgumentNullException(nameof(programManager));
            _programIndex = programIndex;
            _programName = programName;
            _favoriteId = favoriteId;
        }

        protected override bool DoExecuteCommand()
        {
            // Matches on index and favourite id together; a null favourite id matches only
            // programs without a favourite. When nothing matches, returning false leaves the
            // command unexecuted so a later attempt can retry.
            var programInformation = _programManager.AvailableProgramDefinitions.FirstOrDefault(pi =>
                pi.Index == _programIndex && pi.Favorite?.Id == _favoriteId);

            if (programInformation == null) return false;
            _programManager.UserActivityChangeProgramCommand.Execute(programInformation);
            return true;
        }
    }
}

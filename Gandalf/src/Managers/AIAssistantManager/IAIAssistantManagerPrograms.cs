/*
 * Declares reporting the current program or an updated program list to the voice assistant, each
 * returning a bool, and a ChangeProgram event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Gandalf.Managers.AIAssistantManager.AIAssistantManager;

namespace Gandalf.Managers.AIAssistantManager
{
    public interface IAIAssistantManagerPrograms
    {
        Task<bool> RegisterProgramChanged(ProgramInformation programInformation);

        Task<bool> RegisterProgramsUpdated(IList<ProgramInformation> programInformations);

        event EventHandler<ChangeProgramEventArgs> ChangeProgram;
    }
}

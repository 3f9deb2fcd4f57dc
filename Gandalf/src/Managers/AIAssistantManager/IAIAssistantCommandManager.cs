/*
 * Declares adding assistant commands, plus helpers that build, add and return program-change or
 * mute commands.
 */
namespace Gandalf.Managers.AIAssistantManager
{
    public interface IAIAssistantCommandManager
    {
        void AddCommand(IAIAssistantCommand command);
        IAIAssistantCommand AddCommandChangeProgram(ushort programIndex, string programName, int? favoriteId);
        IAIAssistantCommand AddCommandMute(bool mute);
    }
}

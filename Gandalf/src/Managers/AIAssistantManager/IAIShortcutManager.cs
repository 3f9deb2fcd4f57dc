/*
 * Declares fetching assistant shortcuts for a program or for toggling mute, and which shortcut
 * kinds the manager handles.
 */
using System.Threading.Tasks;

namespace Gandalf.Managers.AIAssistantManager
{
    public interface IAIShortcutManager
    {
        Task<IAIShortcut> GetShortcutForProgramInformation(ProgramInformation information);
        Task<IAIShortcut> GetShortcutForToggleMute(bool muted);
        bool HandlesProgramChangeShortcuts { get; }
        bool HandlesVolumeShortcuts { get; }
    }
}

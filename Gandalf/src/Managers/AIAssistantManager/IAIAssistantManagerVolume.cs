/*
 * Declares reporting a hearing system's mute and unmute to the voice assistant, each returning a
 * bool, and a Muted event.
 */
using System;
using System.Threading.Tasks;
using Model;
using static Gandalf.Managers.AIAssistantManager.AIAssistantManager;

namespace Gandalf.Managers.AIAssistantManager
{
    public interface IAIAssistantManagerVolume
    {
        Task<bool> RegisterHearingSystemMuted(IHearingSystem hearingSystem);

        Task<bool> RegisterHearingSystemUnmuted(IHearingSystem hearingSystem);

        event EventHandler<MutedEventArgs> Muted;
    }
}

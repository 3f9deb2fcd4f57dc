/*
 * Declares a single update of the VoIP permissions badge.
 */
using Gandalf.Classes;

namespace Gandalf.Managers.VoipManager
{
    public interface IVoipPermissionsBadgeManager
    {
        void Update();
    }
}

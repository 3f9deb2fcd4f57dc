/*
 * Declares reporting an incoming call from the given call information.
 */
namespace Gandalf.Managers.VoipManager
{
    public interface IVoipTester
    {
        void ReportIncomingCall(VoipCallInfo callInfo);
    }
}

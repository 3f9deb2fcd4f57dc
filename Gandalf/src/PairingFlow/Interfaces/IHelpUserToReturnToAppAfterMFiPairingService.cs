/*
 * Start and Stop contract for a service that helps the user return to the app after MFi pairing.
 */
namespace Gandalf.PairingFlow.Interfaces
{
    public interface IHelpUserToReturnToAppAfterMFiPairingService
    {
        void Start();

        void Stop();
    }
}

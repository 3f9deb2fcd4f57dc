/*
 * Declares an async DHR send for one hearing instrument and a synchronous CanSendDHR check.
 */
using System.Threading.Tasks;

namespace Gandalf
{
    public interface IDHRManager
    {
        Task SendDHRAsync(Model.IHearingInstrument hearingInstrument);

        bool CanSendDHR(Model.IHearingInstrument hearingInstrument);
    }
}

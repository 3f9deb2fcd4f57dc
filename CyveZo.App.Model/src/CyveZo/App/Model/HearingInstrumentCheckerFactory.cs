/*
 * Creates HearingInstrumentCheckerBase instances through ICreator as already-completed tasks, with
 * no HearingInstrumentInfo assigned yet.
 */
using System.Threading.Tasks;
using Common;

namespace Model
{
    public class HearingInstrumentCheckerFactory : ICreator<HearingInstrumentCheckerBase>
    {
        public Task<HearingInstrumentCheckerBase> CreateInstance()
        {
            return Task.FromResult(new HearingInstrumentCheckerBase());
        }
    }
}

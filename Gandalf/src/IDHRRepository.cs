/*
 * Declares an async data send for one hearing instrument and a list of DHRModel entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gandalf
{
    public interface IDHRRepository
    {
        Task SendDRHData(Model.IHearingInstrument hearingInstrument);

        List<DHRModel> DHRModelList { get; }
    }
}

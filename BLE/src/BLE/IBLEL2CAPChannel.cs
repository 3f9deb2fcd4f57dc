/*
 * An L2CAP channel identified by its PSM, exposing separate input and output streams.
 */
using System.IO;
using System.Threading.Tasks;

namespace BLE
{
    public interface IBLEL2CAPChannel
    {
        int PSM { get; }

        Task<Stream> OpenInputStream();

        Task<Stream> OpenOutputStream();
    }
}

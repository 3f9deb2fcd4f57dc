/*
 * Async callback that returns a passcode string for a platform and takes a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

using BLE.HI;

namespace Model
{
    public delegate Task<string> PasscodeRequired(IHIPlatform platform, CancellationToken cancellationToken);
}

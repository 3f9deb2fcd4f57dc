/*
 * State for one pending wait: a manual-reset event that stays signalled once set, result bytes
 * that start empty, success and disconnect flags, and an error code.
 */
using System.Threading;

namespace CyveZo.App.HI
{
    class OutstandingWait
    {
        internal EventWaitHandle Handle { get; } = new EventWaitHandle(false, EventResetMode.ManualReset);

        internal byte[] Result { get; set; } = new byte[0];

        internal bool Success { get; set; }

        internal bool Disconnected { get; set; }

        internal byte ErrorCode;
    }
}

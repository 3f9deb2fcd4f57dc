using System.Threading;

namespace BLE.HI
{
	/// <summary>
	/// State for one pending request. Manual reset keeps the handle signalled for every waiter
	/// after Set. Result starts empty rather than null.
	/// </summary>
	internal class OutstandingWait
	{
		internal bool Success { get; set; }

		// Indicating error coming with the response - shortened to 8 bit
		internal byte ErrorCode;

		internal bool Disconnected { get; set; }

		internal byte[] Result { get; set; }

		internal EventWaitHandle Handle { get; } = new EventWaitHandle(initialState: false, mode: EventResetMode.ManualReset);

		public OutstandingWait()
		{
			Result = new byte[0];
		}
	}
}

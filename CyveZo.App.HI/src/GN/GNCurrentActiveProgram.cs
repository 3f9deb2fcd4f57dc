/*
 * Sets the active program through the inherited program-index property and makes each write wait
 * until DataChanged signals or three seconds pass. DataChanged and InternalWrite share
 * waitingForChange: the write resets it, sends the data, then waits on it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using CyveZo.App.Tracing;
using Common;

namespace BLE.HI.GN
{
	public class GNCurrentActiveProgram : ProgramIndexSelectorProperty
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNCurrentActiveProgram>();
		private readonly ITracer _tracer;

		public GNCurrentActiveProgram()
		{
			var task = Singleton.Get<ITracer>();
			// Blocks the constructing thread until the tracer singleton resolves.
			task.Wait();
			_tracer = task.Result;
		}

        public override bool PreventNotification { get { return false; } }

        public byte GetCurrentActiveProgram()
		{
			return GetProgramIndexSelector();
		}

        /// <summary>
        /// Starts unsignaled; DataChanged is the only place that sets it and InternalWrite the only
        /// place that resets it.
        /// </summary>
        private ManualResetEvent waitingForChange = new ManualResetEvent(false);

		protected override void DataChanged(Guid uuid, byte[] newValue)
		{
			var old = GetCurrentActiveProgram();
			base.DataChanged(uuid, newValue);
			// Signals when the notified index equals the one held before base.DataChanged ran.
			if (old == GetCurrentActiveProgram())
			{
				waitingForChange.Set();
			}
		}

		public Task SetCurrentActiveProgram(byte programIndex)
		{
			return SetProgramIndexSelector(programIndex);
		}

		public override async Task InternalWrite(byte[] data)
		{
			string operationName = "GNCurrentActiveProgram.InternalWrite";
			_tracer.Log("ProgramChange", $"{operationName} start");
			_tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} start");
			_tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} start");
			logger.Trace("Changing program on {0}", platform.Device.UUID);
			// Reset before writing so a signal left over from an earlier notification cannot end
			// this wait early.
			waitingForChange.Reset();
			await base.InternalWrite(data);
			// The wait runs on a pool thread so the caller is not blocked; a timeout result is
			// ignored, so the write finishes after at most 3000 ms of waiting either way.
			await Task.Run(() => waitingForChange.WaitOne(3000));
			logger.Trace("Changed program on {0}", platform.Device.UUID);
			_tracer.Log("ProgramChange", $"{operationName} end");
			_tracer.Log("ProgramChangeHearingInstrument1", $"{operationName} end");
			_tracer.Log("ProgramChangeHearingInstrument2", $"{operationName} end");
		}
	}
}

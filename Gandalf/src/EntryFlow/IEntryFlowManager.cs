/*
 * Tracks the entry flow: pending, active and completed state, enter and exit calls, and events for
 * entering, exiting and restarting.
 */
namespace Gandalf.EntryFlow
{
	using System;

	public interface IEntryFlowManager
	{
		event EventHandler DidEnterEntryFlow;
		event EventHandler DidExitEntryFlow;
		event EventHandler DidRestartEntryFlow;

		bool IsEntryFlowPending { get; }
		bool IsInEntryFlow { get; }
		bool IsEntryFlowCompleted { get; set; }

		void EnterEntryFlow();
		void ExitEntryFlow();
	}
}

/*
 * Carries one hearing-system connection event: the system, the connection state when the event was
 * raised, and whether that system is the hearing model's live system, as HearingSystemManager
 * fills them in.
 */
using System;

namespace Gandalf.Managers.HearingSystemManager
{
	public class HearingSystemEventArgs : EventArgs
	{
		public readonly bool IsLiveSystem;
		public readonly Model.IHearingSystem HearingSystem;
		public readonly HearingSystemConnectedState ConnectedState;

		public HearingSystemEventArgs(Model.IHearingSystem hearingSystem, HearingSystemConnectedState connectedState, bool isLiveSystem)
		{
			IsLiveSystem = isLiveSystem;
			HearingSystem = hearingSystem;
			ConnectedState = connectedState;
		}
	}
}

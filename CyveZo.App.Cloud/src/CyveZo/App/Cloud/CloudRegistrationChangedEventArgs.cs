/*
 * Carries the CloudManagerRegistrationState reported by a registration change; declared in
 * namespace Cloud.
 */
using System;

namespace Cloud
{
	public class CloudRegistrationChangedEventArgs : EventArgs
	{
		public CloudRegistrationChangedEventArgs(CloudManagerRegistrationState state)
		{
			State = state;
		}

		public CloudManagerRegistrationState State { get; }
	}
}

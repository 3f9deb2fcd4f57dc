/*
 * Carries the instrument that AppRegistrationInfo saw change State while connected.
 */
using System;
using CyveZo.App.Model;

namespace CyveZo.App.Cloud
{
	public sealed class HearingInstrumentConnectedEventArgs : EventArgs
	{
		public HearingInstrumentConnectedEventArgs(IHearingInstrument instrument)
		{
			Instrument = instrument;
		}

		public IHearingInstrument Instrument { get; private set; }
	}
}

/*
 * Melodies, each with an explicit number, so the order of members does not matter. Idle is 0, and
 * each number from 1 to 23 is used exactly once.
 */
namespace CyveZo.App.Model
{
	public enum HearingInstrumentMelody
	{
		Idle = 0,
		Kill = 22,
		Busy = 23,

		VolumeChange = 5,
		VolumeLimitReached = 6,


		Program1Selected = 1,
		Program2Selected = 2,
		Program3Selected = 3,
		Program4Selected = 4,
		DAIProgramSelected = 11,
		AutoPhoneProgramSelected = 10,
		StreamingEnabled = 12,
		BTBStreamingEnabled = 16,

		BTPhoneRinging = 14,


		DelayedActivation5Sec = 21,
		DelayedActivation10Sec = 9,
		DelayedActivation20Sec = 19,
		DelayedActivation30Sec = 20,
		DeviceDiagnostics = 17,
		FlightMode = 15,
		LowBatteryWarning = 7,
		PowerDown = 8,
		WirelessPairingSucceeded = 13,
		WirelessExit = 18
	}
}

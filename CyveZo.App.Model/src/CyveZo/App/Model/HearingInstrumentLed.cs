/*
 * LED patterns, grouped by volume, status, program, battery, start-up, streamer and BLE; the
 * values are implicit, so adding a member renumbers the later ones.
 */
namespace CyveZo.App.Model
{
	public enum HearingInstrumentLed
	{
		Idle,

		VolumeChange,
		VolumeMaxMin,

		Status1,
		Status2,
		Status3,
		Status4,
		Status5,
		StatusStream,

		Program1,
		Program2,
		Program3,
		Program4,
		Program5,
		ProgramStream,

		LowBattery,

		NormalStart,
		FlightModeStart,

		StatusStreamerA,
		StatusStreamerB,
		StatusStreamerC,
		BTBStreamer,

		BTLEConnect,
		BTLEDisconnect,
		BTLEDemoLed
        
	}
}

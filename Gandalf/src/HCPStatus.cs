/*
 * Immutable snapshots of whether audio and camera are on for each party in a call. HCPStatus also
 * carries its camera stream as an untyped object.
 */
namespace Gandalf
{
	public class HCPStatus
	{
		public HCPStatus(bool isAudioOn, bool isCameraOn, object cameraStream)
		{
			IsAudioOn = isAudioOn;
			IsCameraOn = isCameraOn;
			CameraStream = cameraStream;
		}

		public bool IsAudioOn { get; }
		public bool IsCameraOn { get; }
		public object CameraStream { get; }
	}

	public class HIUserStatus
	{
		public HIUserStatus(bool isAudioOn, bool isCameraOn)
		{
			IsAudioOn = isAudioOn;
			IsCameraOn = isCameraOn;
		}

		public bool IsAudioOn { get; }
		public bool IsCameraOn { get; }
	}
}

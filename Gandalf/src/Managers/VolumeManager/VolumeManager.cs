/*
 * Applies microphone and device volume and mute changes to the left, right or both instruments of
 * the current hearing system, chosen by VolumeSide flags. Each public method checks the left flag,
 * then the right flag. It calls a helper for each instrument, which reads that instrument's volume
 * value, edits it and assigns it back. Unmute restores the selected program's last known volume,
 * or the instrument's default when that is undefined.
 */
using System;

namespace Gandalf.Managers.VolumeManager
{

	public class VolumeManager : IVolumeManager
	{

		private readonly Model.IHearingModel _hearingModel;

		public VolumeManager(Model.IHearingModel hearingModel)
		{
			_hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
		}

		/// <summary>
		/// With both flags set, left is updated before right; with neither set, nothing happens.
		/// </summary>
		public void SetMicrophoneVolume(VolumeSide side, int volume)
		{
			if (side.HasLeft())
				SetMicrophoneVolume(CurrentHILeft, volume);

			if (side.HasRight())
				SetMicrophoneVolume(CurrentHIRight, volume);
		}

		public void SetMicrophoneMute(VolumeSide side, bool muted)
		{
			if (side.HasLeft())
				SetMicrophoneMute(CurrentHILeft, muted);

			if (side.HasRight())
				SetMicrophoneMute(CurrentHIRight, muted);
		}

		public void SetMicrophoneUnmute(VolumeSide side)
		{
			if (side.HasLeft())
				SetMicrophoneUnmute(CurrentHILeft);

			if (side.HasRight())
				SetMicrophoneUnmute(CurrentHIRight);
		}

		public void SetDeviceVolume(VolumeSide side, int volume)
		{
			if (side.HasLeft())
				SetDeviceVolume(CurrentHILeft, volume);

			if (side.HasRight())
				SetDeviceVolume(CurrentHIRight, volume);
		}

		public void SetDeviceMute(VolumeSide side, bool muted)
		{
			if (side.HasLeft())
				SetDeviceMute(CurrentHILeft, muted);

			if (side.HasRight())
				SetDeviceMute(CurrentHIRight, muted);
		}

		public void SetDeviceUnmute(VolumeSide side)
		{
			if (side.HasLeft())
				SetDeviceUnmute(CurrentHILeft);

			if (side.HasRight())
				SetDeviceUnmute(CurrentHIRight);
		}

		/// <summary>
		/// Read from the current hearing system on each call, so that system must be set.
		/// </summary>
		private Model.IHearingInstrument CurrentHILeft => _hearingModel.CurrentHearingSystem.HILeft;
		private Model.IHearingInstrument CurrentHIRight => _hearingModel.CurrentHearingSystem.HIRight;

		private void SetMicrophoneVolume(Model.IHearingInstrument hearingInstrument, int volume)
		{
			var newVolumeValue = hearingInstrument.MicrophoneVolume;
			newVolumeValue.Muted = false;
			// Setting a volume also unmutes. The cast keeps only the low byte, so values outside 0
			// to 255 wrap; for example, 300 becomes 44.
			newVolumeValue.CurrentVolume = (byte) volume;
			hearingInstrument.MicrophoneVolume = newVolumeValue;
		}

		private void SetMicrophoneMute(Model.IHearingInstrument hearingInstrument, bool muted)
		{
			var newVolumeValue = hearingInstrument.MicrophoneVolume;
			// Only the mute flag changes. Passing false unmutes at the current volume, unlike
			// SetMicrophoneUnmute, which restores a stored volume.
			newVolumeValue.Muted = muted;
			hearingInstrument.MicrophoneVolume = newVolumeValue;
		}

		private void SetMicrophoneUnmute(Model.IHearingInstrument hearingInstrument)
		{
			var lastMicVolume = hearingInstrument.GetSelectedProgram().LastKnownMicrophoneVolume;
			// Uses the instrument default when the program's last known volume is undefined. Going
			// through SetMicrophoneVolume also clears Muted.
			if (lastMicVolume.IsUndefined())
				lastMicVolume = hearingInstrument.DefaultMicrophoneVolume;

			SetMicrophoneVolume(hearingInstrument, lastMicVolume.CurrentVolume);
		}

		private void SetDeviceVolume(Model.IHearingInstrument hearingInstrument, int volume)
		{
			var newVolumeValue = hearingInstrument.DeviceVolume;
			newVolumeValue.Muted = false;
			newVolumeValue.CurrentVolume = (byte) volume;
			hearingInstrument.DeviceVolume = newVolumeValue;
		}

		private void SetDeviceMute(Model.IHearingInstrument hearingInstrument, bool muted)
		{
			var newVolumeValue = hearingInstrument.DeviceVolume;
			newVolumeValue.Muted = muted;
			hearingInstrument.DeviceVolume = newVolumeValue;
		}

		private void SetDeviceUnmute(Model.IHearingInstrument hearingInstrument)
		{
			var lastDeviceVolume = hearingInstrument.GetSelectedProgram().LastKnownDeviceVolume;
			// Same fallback as the microphone path, using the device volumes.
			if (lastDeviceVolume.IsUndefined())
				lastDeviceVolume = hearingInstrument.DefaultDeviceVolume;

			SetDeviceVolume(hearingInstrument, lastDeviceVolume.CurrentVolume);
		}
	}
}

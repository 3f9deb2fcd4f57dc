/*
 * Groups small platform-service contracts and enums: audio playback, full-screen intent
 * permission, phone call permissions split by Android SDK level, the platform type, and vibration
 * by style or by duration and amplitude.
 */
namespace Gandalf.Classes
{
	using System;
	using System.Threading.Tasks;

	public interface IAudioPlayer
	{
		void Load(string folder, string filename);
		void Play();

		Task PlayAsync();
	}

	public interface IFullScreenIntentPermission
	{
		Task<Xamarin.Essentials.PermissionStatus> CheckStatus();
		void Request();
		Task RequestWithDialog();
	}

	/// <summary>
	/// Two separate interfaces with identical members, one for SDK 30 and below and one for SDK 31
	/// and above, so each platform level can register its own implementation.
	/// </summary>
	public interface IPhoneCallPermissionsSdk30AndBelow
	{
		Task<Xamarin.Essentials.PermissionStatus> CheckStatusAsync();
		Task<Xamarin.Essentials.PermissionStatus> RequestAsync();
	}

	public interface IPhoneCallPermissionsSdk31AndAbove
	{
		Task<Xamarin.Essentials.PermissionStatus> CheckStatusAsync();
		Task<Xamarin.Essentials.PermissionStatus> RequestAsync();
	}

	public enum PlatformType
	{
		IOS,
		Droid
	}

	public interface IVibration
	{
		void Vibrate(VibrationStyle style);
	}

	public interface IVibrationAdvanced
	{
		/// <summary>
		/// Unlike IVibration, takes an explicit duration and an integer amplitude instead of a
		/// preset style.
		/// </summary>
		void Vibrate(TimeSpan duration, int amplitude);
	}

	public enum VibrationStyle
	{
		Light, Medium, Heavy, Error
	}
}

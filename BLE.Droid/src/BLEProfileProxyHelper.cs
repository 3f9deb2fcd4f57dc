using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;

namespace BLE.Droid
{
	/// <summary>
	/// The phone's own hearing-aid (ASHA) profile: whether the OS has it (Android 10 and later),
	/// and the instruments connected through it, as the ids this library gives devices.
	/// </summary>
	public static class BLEProfileProxyHelper
	{
		public static bool IsOsSupportedHearingAids(Context context)
		{
			return Build.VERSION.SdkInt >= BuildVersionCodes.Q && BluetoothAdapter.DefaultAdapter != null;
		}

		/// <summary>
		/// Null when the OS has no hearing-aid profile or the profile service cannot be reached.
		/// </summary>
		public static Task<IEnumerable<Guid>> GetBondedHearingAidsAsync(Context context)
		{
			var result = new TaskCompletionSource<IEnumerable<Guid>>();
			var adapter = BluetoothAdapter.DefaultAdapter;
			if (!IsOsSupportedHearingAids(context) || !adapter.GetProfileProxy(context, new HearingAidProfileListener(adapter, result), ProfileType.HearingAid))
			{
				result.TrySetResult(null);
			}

			return result.Task;
		}

		private class HearingAidProfileListener : Java.Lang.Object, IBluetoothProfileServiceListener
		{
			private readonly BluetoothAdapter _adapter;
			private readonly TaskCompletionSource<IEnumerable<Guid>> _result;

			public HearingAidProfileListener(BluetoothAdapter adapter, TaskCompletionSource<IEnumerable<Guid>> result)
			{
				_adapter = adapter;
				_result = result;
			}

			public void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy)
			{
				var devices = proxy.ConnectedDevices.Select(BLEDroidDeviceAddressConverter.DeviceToUuid).ToList();
				_adapter.CloseProfileProxy(profile, proxy);
				_result.TrySetResult(devices);
			}

			public void OnServiceDisconnected(ProfileType profile)
			{
				_result.TrySetResult(null);
			}
		}
	}
}

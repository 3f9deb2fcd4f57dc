using System;
using Android.Content;
using Gandalf.Managers;
using Cloud;

namespace Gandalf.Droid.Platform.Cloud
{
	public class DroidDeviceInfoManager : IDeviceInfoManager
	{
		public DroidDeviceInfoManager()
		{
		}

		/// <summary>
		/// The device is named by the id kept in the "default" preferences, as the push
		/// registration keeps it (made and kept here when there is none yet).
		/// </summary>
		public IDeviceInfo CreateDeviceInfo(string pnsHandle)
		{
			var context = Android.App.Application.Context;
			var prefs = context.GetSharedPreferences("default", FileCreationMode.Private);
			var deviceId = prefs.GetString("DeviceID", null);
			if (deviceId == null)
			{
				deviceId = Guid.NewGuid().ToString();
				prefs.Edit().PutString("DeviceID", deviceId).Commit();
			}

			return new AndroidDeviceInfo(deviceId, pnsHandle, context);
		}
	}
}

/*
 * Background service that reads the Firebase instance token, saves it in the "default" shared
 * preferences and starts registering the device with the cloud, unless cloud use is turned off. A
 * device ID is created once and kept in the same preferences. A blank token is stored as it is,
 * but a random GUID replaces it for the registration call.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Firebase.Iid;
using Gandalf.Droid.Platform.Cloud;
using static Model.HearingInstrumentCheckerJSON;

namespace Gandalf.Droid.Platform.Notifications
{
    [Service(Exported = false)]
    class RegistrationIntentService : IntentService
    {
        static readonly object Locker = new object();

        public RegistrationIntentService() : base("RegistrationIntentService")
        { }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                // The static lock stops two intents from storing and registering at the same time,
                // even across service instances.
                lock (Locker)
                {
                    if (HearingInstrumentCheckerData.CloudDisabled)
                    {
                        return;
                    }

                    var token = FirebaseInstanceId.Instance.Token;
                    Log.Debug("RegistrationIntentService", "GCM Registration Token received");

                    StoreRegistrationToken(token);
                    // RegisterDevicesInCloud is async void, so this call returns at its first
                    // await and the lock is released before the cloud registration finishes.
                    SendRegistrationToAppServer(token);
                }
            }
            catch (Exception)
            {
                Log.Debug("RegistrationIntentService", "Failed to get a registration token");
                return;
            }
        }

        void StoreRegistrationToken(string token)
        {
            var prefs = GetSharedPreferences("default", FileCreationMode.Private);
            var editor = prefs.Edit();
            editor.PutString("Token", token);
            editor.Commit();
        }

        void SendRegistrationToAppServer(string token)
        {
            RegisterDevicesInCloud(token);
        }

        private async void RegisterDevicesInCloud(string token)
        {
            var prefs = ApplicationContext.GetSharedPreferences("default", FileCreationMode.Private);
            // A GUID stands in for a blank token so the registration call gets a non-empty value.
            var newToken = string.IsNullOrWhiteSpace(token) ? Guid.NewGuid().ToString() : token;
            var deviceId = prefs.GetString("DeviceID", null);
            if (deviceId == null)
            {
                deviceId = Guid.NewGuid().ToString();
                prefs.Edit().PutString("DeviceID", deviceId).Commit();
            }

            await SetupCloud.RegisterWithCloud(ApplicationContext, deviceId, newToken);
        }
    }
}

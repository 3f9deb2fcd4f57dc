/*
 * Runs cloud registration as a JobIntentService job. EnqueueRegistration queues work under a fixed
 * job id. OnHandleWork reads the current Firebase token, saves it to shared preferences and
 * registers with the cloud using a persistent device id. Nothing is done when cloud is disabled,
 * and exceptions are logged.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

using Firebase.Iid;

using Gandalf.Extensions;

using Cloud;


namespace Gandalf.Droid.Platform.Notifications
{
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Exported = true)]
    public class RegistrationScheduler : Android.Support.V4.App.JobIntentService
    {
        static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<RegistrationScheduler>();

        /// <summary>
        /// JobIntentService expects one job id per service class, and every enqueue here uses this
        /// one.
        /// </summary>
        const int RegistrationJobId = 1000;

        public static void EnqueueRegistration(Context context)
        {
            EnqueueWork(context, Java.Lang.Class.FromType(typeof(RegistrationScheduler)), RegistrationJobId, new Intent(context, typeof(RegistrationScheduler)));
        }

        protected override async void OnHandleWork(Intent intent)
        {
            try
            {
                if (Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled)
                    return;

                string token = FirebaseInstanceId.Instance.Token;
                logger.Debug("Firebase Registration Token: {0}", token);

                StoreRegistrationToken(token);
                await SendRegistrationToAppServerAsync(token);
            }
            catch (Exception e)
            {
                logger.Error(e, nameof(RegistrationScheduler));
            }
        }

        void StoreRegistrationToken(string token)
        {
            // The token is saved under "Token" in the private "default" preferences, the same file
            // that holds DeviceID.
            GetSharedPreferences("default", FileCreationMode.Private).Edit().PutString("Token", token).Commit();
        }

        private async Task SendRegistrationToAppServerAsync(string token)
        {
            ISharedPreferences pref = ApplicationContext.GetSharedPreferences("default", FileCreationMode.Private);
            // A blank token is replaced by a new random GUID on each such run, so registration
            // still has an identifier.
            string uniqueId = (String.IsNullOrWhiteSpace(token)) ? Guid.NewGuid().ToString() : token;
            string deviceID;
            deviceID = pref.GetString("DeviceID", null);
            // DeviceID is generated once and committed to preferences, so later registrations
            // reuse the same value.
            if (deviceID == null)
            {
                deviceID = Guid.NewGuid().ToString();
                pref.Edit().PutString("DeviceID", deviceID).Commit();
            }

            await Droid.Platform.Cloud.SetupCloud.RegisterWithCloud(ApplicationContext, deviceID, uniqueId);
        }
    }
}

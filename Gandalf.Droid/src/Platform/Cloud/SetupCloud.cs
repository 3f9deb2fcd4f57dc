/*
 * Builds the Android description of this install and registers it with the cloud backend.
 * AndroidDeviceInfo captures the device id, push token, package name and app version at
 * construction, and reads the model, OS release and UI culture live. RegisterWithCloud waits for
 * the cloud and consent managers, wraps the device info into registration data and sends it. Every
 * failure is logged and swallowed.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Cloud;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Model.Consent;
using MvvmCross.Platform;

namespace Gandalf.Droid.Platform.Cloud
{
    public class AndroidDeviceInfo : IDeviceInfo
    {
        public AndroidDeviceInfo(string deviceId, string token, Context ctx)
        {
            UniqueDeviceId = deviceId;
            PNSHandle = token;
            AppPackageName = ctx.PackageName;
            // An IAppInfo singleton must be registered with MvvmCross before any AndroidDeviceInfo
            // is created.
            AppVersion = Mvx.GetSingleton<IAppInfo>().AppVersion;
        }

        public string UniqueDeviceId { get; private set; }
        public DeviceType DeviceType { get { return DeviceType.Android; } }
        public string Model { get { return Build.Model; } }
        public string PNSHandle { get; set; }
        public string OSVersion { get { return Build.VERSION.Release; } }
        /// <summary>
        /// Returns a fixed string, not the hardware maker from Build.
        /// </summary>
        public string Manufacturer { get { return "Android"; } }
        public string UILanguage { get { return CultureInfo.CurrentCulture.Name; } }
        public string AppPackageName { get; private set; }
        public string AppVersion { get; private set; }

        public bool IsVOIPNotificationEnabled
        {
            get
            {
                return global::Model.CommonCheckerJSON.CommonBrandData.TeleAudiologyEnabled;
            }
        }

        public string VOIPPNSHandle
        {
            get
            {
                // The VoIP handle is the same token as the regular push handle.
                return PNSHandle;
            }
        }
    }

    public static class SetupCloud
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(SetupCloud));

        #region Public Methods
        public static async Task RegisterWithCloud(Context context, string deviceId, string pushDeviceToken)
        {
            try
            {
                var cloudManager = await Singleton.Get<ICloudManager>();
                // The consent manager's value is not used; awaiting it only makes registration
                // wait until that manager can be obtained.
                await Singleton.Get<IConsentManager>();

                var regInfo = await AppRegistrationInfo.CreateAsync(new AndroidDeviceInfo(deviceId, pushDeviceToken, context));

                //  Register App
                try
                {
                    // Both catch clauses below log and return, so a missing network and any other
                    // failure look the same to the caller: the task completes without error and no
                    // retry is made here.
                    await cloudManager.RegisterAppAsync(regInfo);
                }
#pragma warning disable CA1031 // Do not catch general exception types
                catch (NoNetworkException exception)
#pragma warning restore CA1031 // Do not catch general exception types
                {
                    logger.Error(exception, "Exception thrown in SetupCloud.RegisterWithCloud.");
                    return;
                }
                catch (Exception exception)
                {
                    logger.Error(exception, "Exception thrown in SetupCloud.RegisterWithCloud.");
                    return;
                }
            }
            catch (Exception exception)
            {
                // Catches failures from resolving the managers or building the registration info,
                // which happen before the inner try.
                logger.Error(exception, "Exception thrown in SetupCloud.RegisterWithCloud.");
            }
        }
        #endregion
    }
}

/*
 * Maps the app's permission enum onto Xamarin.Essentials checks and requests, and chains the
 * permissions a call needs through callbacks. RequestPermissionsMandatoryForVoip runs the Android
 * phone-account steps, then AnswerPhoneCall, then RequestMicAndCameraPermission for microphone and
 * camera, and hands one final status to the completion handler. Every request goes from the
 * callback overload of RequestPermissionAsync, through the Task overload, to
 * DoRequestPermissionStatus, which checks first and prompts only when the permission is not
 * granted. Subclasses raise the permission events through the two protected helpers.
 */
using System;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Gandalf.Managers.VoipManager;
using Xamarin.Essentials;
using MvvmCross.Platform;
using static Xamarin.Essentials.Permissions;

namespace Gandalf.Classes
{
    /// <summary>
    /// Carries one permission and its status for OnPermissionChanged. Both properties stay settable
    /// after construction.
    /// </summary>
    public class PermissionChangedEventArgs : EventArgs
    {
        public PermissionChangedEventArgs(GandalfPermissionEnums permission, PermissionStatus status)
        {
            Permission = permission;
            Status = status;
        }
        public GandalfPermissionEnums Permission { get; set; }
        public PermissionStatus Status { get; set; }
    }

    public class CrossPlatformPermissions : ICrossPlatformPermissions
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CrossPlatformPermissions>();

        /// <summary>
        /// Raised only from LocationPermissionsChanged, with every reported location status in one
        /// dictionary.
        /// </summary>
        public virtual event EventHandler<PermissionsChangedEventArgs> OnLocationPermissionsChanged;

        public virtual event EventHandler<PermissionChangedEventArgs> OnPermissionChanged;

        /// <summary>
        /// Results arrive only through completionHandler, which may be null. The request tasks
        /// started here are not awaited, so the method returns before any prompt is answered.
        /// </summary>
        public void RequestPermissionsMandatoryForVoip(bool forceAll, CrossPlatformPermissionsCallbackDelegate completionHandler)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var droidCallingPrepManager = Mvx.Resolve<IDroidVoipCallingPrepManager>();

                // If registration fails, the completion handler gets Denied and the method returns.
                if (!droidCallingPrepManager.RegisterPhoneAccount())
                {
                    Logger.Error("Error in Registering Phone Account. App will not be able to start LA calls.");
                    completionHandler?.Invoke(PermissionStatus.Denied);
                    return;
                }

                // On Nougat with the phone account disabled, the account is enabled first and, on
                // success, the flow goes straight to microphone and camera. The return stops the
                // AnswerPhoneCall request below from also running. With the account already
                // enabled, the flow falls through to AnswerPhoneCall.
                if (droidCallingPrepManager.IsRunningOnAndroidNougat())
                {
                    if (!droidCallingPrepManager.IsPhoneAccountEnabledOnNougat())
                    {
                        droidCallingPrepManager.EnableCallingAccountOnAndroidNougat(isPhoneAccountEnabled =>
                        {
                            if (!isPhoneAccountEnabled)
                            {
                                completionHandler?.Invoke(PermissionStatus.Denied);
                            }
                            else
                            {
                                RequestMicAndCameraPermission(forceAll, completionHandler);
                            }
                        });

                        return;
                    }
                }

                // Any status other than Granted ends the chain and is passed on unchanged, so
                // microphone and camera are not asked.
                RequestPermissionAsync(GandalfPermissionEnums.AnswerPhoneCall, (answerPhoneCallPermissionStatus) =>
                {
                    if (answerPhoneCallPermissionStatus == PermissionStatus.Granted)
                    {
                        RequestMicAndCameraPermission(forceAll, completionHandler);
                    }
                    else
                    {
                        completionHandler?.Invoke(answerPhoneCallPermissionStatus);
                    }
                });
            }
            else
            {
                RequestMicAndCameraPermission(forceAll, completionHandler);
            }
        }

        /// <summary>
        /// With forceAll, the camera is asked even after a refused microphone, and only the
        /// camera's status is reported. Example: microphone Denied and camera Granted gives Granted
        /// with forceAll. Without forceAll it gives Denied, and the camera is never asked.
        /// </summary>
        private void RequestMicAndCameraPermission(bool forceAll, CrossPlatformPermissionsCallbackDelegate completionHandler)
        {
            RequestPermissionAsync(GandalfPermissionEnums.Microphone, (microphonePermissionStatus) =>
            {
                if (microphonePermissionStatus == PermissionStatus.Granted || forceAll)
                {
                    RequestPermissionAsync(GandalfPermissionEnums.Camera, (cameraPermissionStatus) =>
                    {
                        completionHandler?.Invoke(cameraPermissionStatus);
                    });
                }
                else
                {
                    completionHandler?.Invoke(microphonePermissionStatus);
                }
            });
        }

        /// <summary>
        /// Reads statuses without prompting. Only Denied stops early. On Android a denied
        /// AnswerPhoneCall returns Denied, and so does a denied microphone. Any other microphone
        /// status falls through, and the camera's status is the result. Example: microphone Unknown
        /// and camera Granted returns Granted.
        /// </summary>
        public async Task<PermissionStatus> VoipPermissionStatusAsync()
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if ((await CheckPermissionStatusAsync(GandalfPermissionEnums.AnswerPhoneCall)) == PermissionStatus.Denied)
                {
                    return PermissionStatus.Denied;
                }
            }

            var microphonePermissionStatus = await CheckPermissionStatusAsync(GandalfPermissionEnums.Microphone);
            Logger.Trace("microphonePermissionStatus = {0}", microphonePermissionStatus);

            if (microphonePermissionStatus == PermissionStatus.Denied)
            {
                return PermissionStatus.Denied;
            }

            var cameraPermissionStatus = await CheckPermissionStatusAsync(GandalfPermissionEnums.Camera);
            Logger.Trace("cameraPermissionStatus = {0}", cameraPermissionStatus);

            return cameraPermissionStatus;
        }

        /// <summary>
        /// The catch sees only exceptions thrown before a task is returned, such as the
        /// ArgumentException for an unlisted value, which yields Unknown. A returned task that
        /// faults later carries its exception to the awaiting caller.
        /// </summary>
        public virtual Task<PermissionStatus> CheckPermissionStatusAsync(GandalfPermissionEnums permissionType)
        {
            try
            {
                switch (permissionType)
                {
                    case GandalfPermissionEnums.Camera:
                        return Permissions.CheckStatusAsync<Camera>();

                    case GandalfPermissionEnums.Microphone:
                        return Permissions.CheckStatusAsync<Microphone>();

                    case GandalfPermissionEnums.LocationAlways:
                        return Permissions.CheckStatusAsync<LocationAlways>();

                    case GandalfPermissionEnums.LocationWhenInUse:
                        return Permissions.CheckStatusAsync<LocationWhenInUse>();

                    case GandalfPermissionEnums.AnswerPhoneCall:
                        return Permissions.CheckStatusAsync<Phone>();

                    default:
                        throw new ArgumentException("Unknown enum value", nameof(permissionType));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error occured in {0}", nameof(CheckPermissionStatusAsync));
            }

            return Task.FromResult(PermissionStatus.Unknown);
        }

        /// <summary>
        /// Bridges the callback-style DoRequestPermissionStatus into a Task. The result is whatever
        /// that method sets on the completion source.
        /// </summary>
        public async Task<PermissionStatus> RequestPermissionAsync(GandalfPermissionEnums permissionType)
        {
            TaskCompletionSource<PermissionStatus> taskCompletionSource = new TaskCompletionSource<PermissionStatus>();
            DoRequestPermissionStatus(permissionType, taskCompletionSource);

            return await taskCompletionSource.Task;
        }

        /// <summary>
        /// The method catches everything itself and reports failures as Unknown. An exception
        /// leaving an async void method has no caller to receive it and is rethrown on the
        /// synchronization context.
        /// </summary>
        private async void DoRequestPermissionStatus(GandalfPermissionEnums permissionType, TaskCompletionSource<PermissionStatus> taskCompletionSource)
        {
            try
            {
                Logger.Trace("DoRequestPermissionStatus for {0}", permissionType);
                var status = await CheckPermissionStatusAsync(permissionType);
                // An already granted permission completes without a prompt and without raising
                // OnPermissionChanged.
                if (status == PermissionStatus.Granted)
                {
                    Logger.Trace("Already granted");
                    taskCompletionSource.SetResult(status);
                    return;
                }

                // Permissions.RequestAsync has to run on the main thread, so the prompt is issued
                // there.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    PermissionStatus result = PermissionStatus.Unknown;

                    Logger.Trace("Requesting permission for {0}", permissionType);

                    try
                    {
                        switch (permissionType)
                        {
                            case GandalfPermissionEnums.Camera:
                                result = await Permissions.RequestAsync<Camera>();
                                break;

                            case GandalfPermissionEnums.Microphone:
                                result = await Permissions.RequestAsync<Microphone>();
                                break;

                            case GandalfPermissionEnums.LocationAlways:
                                result = await Permissions.RequestAsync<LocationAlways>();
                                break;

                            case GandalfPermissionEnums.LocationWhenInUse:
                                result = await Permissions.RequestAsync<LocationWhenInUse>();
                                break;

                            case GandalfPermissionEnums.AnswerPhoneCall:
                                result = await Permissions.RequestAsync<Phone>();
                                break;

                            default:
                                taskCompletionSource.SetResult(PermissionStatus.Unknown);
                                throw new ArgumentException("Unknown enum value", nameof(permissionType));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A request that throws still completes the task, with the result left at
                        // Unknown, and still raises OnPermissionChanged.
                        Logger.Error(ex, "Error occured in RequestPermissionAsync");
                    }

                    Logger.Info("RequestPermissionAsync got result: " + result.ToString());
                    taskCompletionSource.SetResult(result);
                    OnPermissionChanged?.Invoke(this, new PermissionChangedEventArgs(permissionType, result));
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error occured in RequestPermissionAsync");
                taskCompletionSource.SetResult(PermissionStatus.Unknown);
            }
        }

        /// <summary>
        /// Returns the plugin's answer, or false when the plugin call throws.
        /// </summary>
        public bool OpenAppSettings()
        {
            try
            {
                return Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error occured in {0}", nameof(OpenAppSettings));
            }

            return false;
        }

        /// <summary>
        /// Passes the status to completionHandler, then raises OnPermissionChanged. When a prompt
        /// was shown, DoRequestPermissionStatus has already raised it, so subscribers can see the
        /// same result twice.
        /// </summary>
        private async Task RequestPermissionAsync(GandalfPermissionEnums permissionType, CrossPlatformPermissionsCallbackDelegate completionHandler)
        {
            var status = await RequestPermissionAsync(permissionType);
            completionHandler?.Invoke(status);
            OnPermissionChanged?.Invoke(this, new PermissionChangedEventArgs(permissionType, status));
        }

        /// <summary>
        /// The aggregate event fires once, then OnPermissionChanged fires once per entry. An empty
        /// dictionary raises only the aggregate event.
        /// </summary>
        protected void LocationPermissionsChanged(System.Collections.Generic.Dictionary<GandalfPermissionEnums, PermissionStatus> permissions)
        {
            var args = new PermissionsChangedEventArgs(permissions);
            OnLocationPermissionsChanged?.Invoke(this, args);
            permissions.ForEach((permission) =>
            {
                OnPermissionChanged?.Invoke(this, new PermissionChangedEventArgs(permission.Key, permission.Value));
            });
        }

        /// <summary>
        /// A field-like event can be invoked only from its declaring class, so subclasses raise
        /// OnPermissionChanged through this method.
        /// </summary>
        protected void RaisePermissionChanged(GandalfPermissionEnums permission, PermissionStatus status)
        {
            OnPermissionChanged?.Invoke(this, new PermissionChangedEventArgs(permission, status));
        }

    }
}

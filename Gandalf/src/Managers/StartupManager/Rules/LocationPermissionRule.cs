/*
 * A startup rule that requests background location permission. It matches unless the when-in-use
 * status reports Disabled. ExecuteAsync logs both location statuses before and after its requests.
 * On Android 11 or later it asks for when-in-use first and asks for always only once that is
 * granted; on other systems it asks for always directly. It returns true whatever the user chose.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Xamarin.Essentials;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class LocationPermissionRule : IRuleAsync, IExecuteOnce
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<LocationPermissionRule>();

        public LocationPermissionRule()
        {
        }

        public bool ShowInDemoMode => false;

        public async Task<bool> IsMatchAsync()
        {
            bool isMatch = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Disabled;
            if (isMatch)
            {
                logger.Debug("Location service is enabled");
            }
            else
            {
                logger.Debug("Location service is NOT enabled");
            }

            // The awaited Task.FromResult completes at once and only passes isMatch through.
            return await Task.FromResult(isMatch);            
        }

        public async Task<bool> ExecuteAsync()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            logger.Debug($"Permission.LocationWhenInUse before = {status}");
            status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            logger.Debug($"Permission.LocationAlways before = {status}");

            if (IsAndroid11orLater())
            {
                // Two step request for background location
                if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                {
                    logger.Debug($"Requesting Permissions.LocationWhenInUse");
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                // Checked again after the request, so the always prompt is reached only when the
                // first step was granted.
                if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
                {
                    logger.Debug($"Requesting Permissions.LocationAlways");
                    await Permissions.RequestAsync<Permissions.LocationAlways>();
                }
            }
            else
            {
                // Single step request for background location
                if (await Permissions.CheckStatusAsync<Permissions.LocationAlways>() != PermissionStatus.Granted)
                {
                    logger.Debug($"Requesting Permissions.LocationAlways");
                    await Permissions.RequestAsync<Permissions.LocationAlways>();
                }
            }

            status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            logger.Debug($"Permission.LocationWhenInUse after = {status}");
            status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            logger.Debug($"Permission.LocationAlways after = {status}");

            return true;
        }

        private bool IsAndroid11orLater()
        {
            // Every non-Android platform takes the single-step path.
            if (Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform != Plugin.DeviceInfo.Abstractions.Platform.Android)
            {
                return false;
            }

            // When TryParse fails, major stays 0 and the device counts as older than 11. For
            // example, "11" parses to 11, but a dotted string such as "11.0" does not parse as an
            // int.
            int.TryParse(DeviceInfo.VersionString, out int major);
            return major >= 11;
        }

        #region IExecuteOnce

        public bool IsExecuted { get; set; }

        #endregion
    }
}

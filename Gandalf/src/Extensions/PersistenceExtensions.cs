/*
 * Extension methods on IPersistenceManager that read and write boolean user settings under fixed
 * keys. Each getter returns the stored bool if there is one, and otherwise a default: true for
 * favorites auto update, false for the price-point flag, and a parsed resource string for the
 * connection and discovery options. Only SetFavoritesAutoUpdate and
 * SetShownPricePointDifferentiation flush after writing. SetFavoritesAutoUpdate also notifies the
 * location manager, resolved through Mvx, when the value changes.
 */
using System;
using System.Resources;
using Gandalf.Location;
using Persistence;
using MvvmCross.Platform;
using CyveZo.App.Diagnostics.AppCenter;

namespace Gandalf.Extensions
{
    /// <summary>
    /// User-setting accessors. When a value was never stored, it falls back to a default from the
    /// app's string resources.
    /// </summary>
    public static class PersistenceExtensions
    {
        /// <summary>
        /// Storage keys. The resource names used for defaults are different strings, so renaming a
        /// key does not affect its default.
        /// </summary>
        const string KeyDisconnectWhenGoingToBackground = "settings.disconnectWhenGoingToBackground";
        const string KeyBLEConnectionEnabled = "settings.bleConnectionEnabled";
        const string KeyUseScanForDiscovery = "settings.useScanForDiscovery";
        const string KeyUsePairedDevicesForDiscovery = "settings.usePairedDevicesForDiscovery";
        const string KeyAutoProgramChange = "settings.auto.program.change";
        const string KeyAutoProgramChangeDemoMode = "settings.auto.program.change.demo";
        const string KeyHasDisplayedPricePointDifferentiation = "state.has.displayed.price.point.differentiation";
        /// <summary>
        /// Used for both the normal and the demo key, so GetFavoritesAutoUpdate never returns null
        /// despite its nullable type.
        /// </summary>
        const bool AutoDetectFavoritsDefaultValue = true;

        public static void SetFavoritesAutoUpdate(this IPersistenceManager persistenceManager, bool autoUpdate, bool isInDemoMode)
        {    
            // The stored value, or the default of true if unset, is compared so writes, flushes
            // and broadcasts happen only on a real change.
            bool? currentAutoUpdate = GetFavoritesAutoUpdate(persistenceManager, isInDemoMode);
            // Example: with nothing stored and autoUpdate true, true is compared to true and
            // nothing happens. With autoUpdate false, false is written, flushed and broadcast as
            // true.
            if (currentAutoUpdate != autoUpdate)
            {
                persistenceManager.SetUserSetting(GetAutoProgramChangePreferenceName(isInDemoMode), autoUpdate);
                persistenceManager.FlushUserSettings();
                // Local location notifications are broadcast only when auto update is turned off.
                Mvx.GetSingleton<ILocationManager>().BroadcastLocalNotifications(!autoUpdate);
            }
        }

        public static bool? GetFavoritesAutoUpdate(this IPersistenceManager persistenceManager, bool isInDemoMode)
        {
            // Demo mode keeps its own preference, so demo use does not alter the real setting.
            return persistenceManager.GetUserSettingAsBoolNullable(GetAutoProgramChangePreferenceName(isInDemoMode)) ?? AutoDetectFavoritsDefaultValue;
        }

        /// <summary>
        /// Both the setter and the getter go through this method, so reads and writes in one mode
        /// always use the same key.
        /// </summary>
        static string GetAutoProgramChangePreferenceName(bool isInDemoMode)
        {
            return isInDemoMode ? KeyAutoProgramChangeDemoMode : KeyAutoProgramChange;
        }

        /// <summary>
        /// Writes and flushes at once. Passing false resets the flag, so the differentiation counts
        /// as not yet shown.
        /// </summary>
        public static void SetShownPricePointDifferentiation(this IPersistenceManager persistenceManager, bool hasShown = true)
        {
            persistenceManager.SetUserSetting(KeyHasDisplayedPricePointDifferentiation, hasShown);
            persistenceManager.FlushUserSettings();
        }

        public static bool HasShownPricePointDifferentiation(this IPersistenceManager persistenceManager)
        {
            // An unset flag reads as not yet shown.
            return persistenceManager.GetUserSettingAsBoolNullable(KeyHasDisplayedPricePointDifferentiation) ?? false;
        }

        public static bool DisconnectWhenGoingToBackground(this IPersistenceManager persistenceManager)
        {
            // An unset value falls back to a resource string parsed as a bool. A non-bool string
            // throws FormatException.
            return persistenceManager.GetUserSettingAsBoolNullable(KeyDisconnectWhenGoingToBackground) ?? Boolean.Parse(Mvx.GetSingleton<ResourceManager>().GetString("DisconnectWhenGoingToBackground"));
        }

        /// <summary>
        /// Writes without calling FlushUserSettings, unlike the two setters above.
        /// </summary>
        public static void DisconnectWhenGoingToBackground(this IPersistenceManager persistenceManager, bool state)
        {
            persistenceManager.SetUserSetting(KeyDisconnectWhenGoingToBackground, state);
        }

        public static bool BLEConnectionEnabled(this IPersistenceManager persistenceManager)
        {
            // Same fallback as DisconnectWhenGoingToBackground, using the BLEConnectionEnabled
            // resource. While nothing is stored, the resource is looked up and parsed on every
            // call.
            return persistenceManager.GetUserSettingAsBoolNullable(KeyBLEConnectionEnabled) ?? Boolean.Parse(Mvx.GetSingleton<ResourceManager>().GetString("BLEConnectionEnabled"));
        }

        public static void BLEConnectionEnabled(this IPersistenceManager persistenceManager, bool state)
        {
            persistenceManager.SetUserSetting(KeyBLEConnectionEnabled, state);
        }

        public static bool UseScanForDiscovery(this IPersistenceManager persistenceManager)
        {
            // The UseScanForDiscovery resource is the default until a value is stored.
            return persistenceManager.GetUserSettingAsBoolNullable(KeyUseScanForDiscovery) ?? Boolean.Parse(Mvx.GetSingleton<ResourceManager>().GetString("UseScanForDiscovery"));
        }

        /// <summary>
        /// Writes without flushing.
        /// </summary>
        public static void UseScanForDiscovery(this IPersistenceManager persistenceManager, bool state)
        {
            persistenceManager.SetUserSetting(KeyUseScanForDiscovery, state);
        }

        public static bool UsePairedDevicesForDiscovery(this IPersistenceManager persistenceManager)
        {
            // The UsePairedDevicesForDiscovery resource is the default until a value is stored. As
            // with the other parsed defaults, a non-bool resource string throws FormatException.
            return persistenceManager.GetUserSettingAsBoolNullable(KeyUsePairedDevicesForDiscovery) ?? Boolean.Parse(Mvx.GetSingleton<ResourceManager>().GetString("UsePairedDevicesForDiscovery"));
        }

        /// <summary>
        /// Writes without flushing, like the other connection and discovery setters.
        /// </summary>
        public static void UsePairedDevicesForDiscovery(this IPersistenceManager persistenceManager, bool state)
        {
            persistenceManager.SetUserSetting(KeyUsePairedDevicesForDiscovery, state);
        }
    }
}

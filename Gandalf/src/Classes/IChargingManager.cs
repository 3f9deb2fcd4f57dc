using System;
using Gandalf.ViewModels;

namespace Gandalf.Classes
{
    /// <summary>
    /// The IChargingManager keeps track of battery charging.
    /// </summary>
    public interface IChargingManager
    {
        /// <summary>
        /// Tells the home screen how charging limits it.
        /// </summary>
        HomeDisableStateEnum GetChargingHomeDisableState();

        /// <summary>
        /// Returns the BatteryLevel of the left hearing instrument if left hearing instrument supports battery charging 
        /// and is located in the charger and if not, returns BatteryLevel.Undefined .
        /// Is used to update the battery icon on the LHS.
        /// </summary>
        /// <returns>BatteryLevel of left hearing instrument if left hearing instrument supports battery charging and is located in the charger, otherwise returns BatteryLevel.Undefined</returns>
        BatteryLevel LeftBatteryLevel { get; }

        /// <summary>
        /// Returns the BatteryLevel of the right hearing instrument if right hearing instrument supports battery charging 
        /// and is located in the charger and if not, returns BatteryLevel.Undefined . 
        /// Is used to update the battery icon on the RHS.
        /// </summary>
        /// <returns>BatteryLevel of right hearing instrument if right hearing instrument supports battery charging and is located in the charger, otherwise returns BatteryLevel.Undefined</returns>
        BatteryLevel RightBatteryLevel { get; }

        /// <summary>
        /// Used to determine if either left or right hearing instrument is charging.
        /// </summary>
        bool AnyCharging { get; }

        /// <summary>
        /// Used to determine if both left and right hearing instrument is charging.
        /// </summary>
        bool AllCharging { get; }
        /// <summary>
        /// When this is false, the side battery levels are expected to stay BatteryLevel.Undefined.
        /// </summary>
        bool BatteryChargingSupported { get; }
        /// <summary>
        /// Per-side flags; AnyCharging and AllCharging combine these two.
        /// </summary>
        bool RightSideIsCharging { get; }
        bool LeftSideIsCharging { get; }
        /// <summary>
        /// Set when the app started while an instrument was in the charger, so startup can act on
        /// it.
        /// </summary>
        bool BootFromCharging { get; set; }

        /// <summary>
        /// Raised when any charging value above changes; listeners should read the properties
        /// again.
        /// </summary>
        event EventHandler UpdateChargingStatusChanged;
    }
}

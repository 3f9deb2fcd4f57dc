// Stand-in for Plugin.Battery v3 (not served): the phone's battery.
using System;
using Plugin.Battery.Abstractions;

namespace Plugin.Battery.Abstractions
{
    public enum BatteryStatus
    {
        Charging,
        Discharging,
        Full,
        NotCharging,
        Unknown,
    }

    public class BatteryChangedEventArgs : EventArgs
    {
        public int RemainingChargePercent { get; set; }

        public BatteryStatus Status { get; set; }
    }

    public interface IBattery
    {
        int RemainingChargePercent { get; }
        BatteryStatus Status { get; }
        event EventHandler<BatteryChangedEventArgs> BatteryChanged;
    }
}

namespace Plugin.Battery
{
    /// <summary>
    /// Reports what the host gives it; until then a full battery of unknown charging state.
    /// </summary>
    public class BatteryImplementation : IBattery
    {
        public int RemainingChargePercent { get; private set; } = 100;

        public BatteryStatus Status { get; private set; } = BatteryStatus.Unknown;

        public event EventHandler<BatteryChangedEventArgs> BatteryChanged;

        /// <summary>
        /// Exists only in this stub: the host sets charge and status and raises BatteryChanged,
        /// while the plugin reads both from the phone itself.
        /// </summary>
        public void Set(int remainingChargePercent, BatteryStatus status)
        {
            RemainingChargePercent = remainingChargePercent;
            Status = status;
            BatteryChanged?.Invoke(this, new BatteryChangedEventArgs { RemainingChargePercent = remainingChargePercent, Status = status });
        }
    }

    public static class CrossBattery
    {
        public static IBattery Current { get; } = new BatteryImplementation();
    }
}

/*
 * Exposes the battery plugin's current status and charge. It re-raises the plugin's change
 * notification as this service's BatteryChanged event. It subscribes in the constructor and
 * unsubscribes in the finalizer.
 */
using System;
using Plugin.Battery;
using Plugin.Battery.Abstractions;

namespace Gandalf.Services
{
    public class BatteryStatusService : IBatteryStatusService
    {
        public event EventHandler BatteryChanged;

        public BatteryStatusService()
        {
            this.SubscribeToEvents();
        }

        ~BatteryStatusService()
        {
            this.UnsubscribeFromEvents();
        }
        public BatteryStatus Status
        {
            get
            {
                return CrossBattery.Current.Status;
            }
        }
        public int RemainingChargePercent
        {
            get
            {
                return CrossBattery.Current.RemainingChargePercent;
            }
        }

        private void SubscribeToEvents()
        {
            CrossBattery.Current.BatteryChanged += this.CrossBattery_Current_BatteryChanged;
        }

        private void UnsubscribeFromEvents()
        {
            CrossBattery.Current.BatteryChanged -= this.CrossBattery_Current_BatteryChanged;
        }

        private void CrossBattery_Current_BatteryChanged(object sender, BatteryChangedEventArgs e)
        {
            // The event is raised with this as sender and null args, so handlers must read Status
            // or RemainingChargePercent for the new values.
            this.BatteryChanged?.Invoke(this, null);
        }
    }
}

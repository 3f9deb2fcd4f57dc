/*
 * Sends a battery or charging change for one instrument side as the event
 * "Charging.BatteryChargingChanged", with entries side, batteryLevel and chargingStatus; the enums
 * are written by name.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    public enum Side
    {
        Left,
        Right,
    }

    /// <summary>
    /// What an instrument runs on: its charger or its battery.
    /// </summary>
    public enum ChargingStatus
    {
        Battery,
        Charger,
    }

    public interface IChargingEvent : ITrackingEvent
    {
        void BatteryChargingChanged(Side side, int batteryLevel, ChargingStatus chargingStatus);
    }

    public class ChargingEvent : GandalfEvent, IChargingEvent
    {
        public ChargingEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// Arguments must follow the parameter order, because Send pairs values with parameter
        /// names by position.
        /// </summary>
        public void BatteryChargingChanged(Side side, int batteryLevel, ChargingStatus chargingStatus)
            => Send(MethodBase.GetCurrentMethod(), side, batteryLevel, chargingStatus);
    }
}

/*
 * Defines the tracking event recorded when Auracast settings are written to an accessory; each
 * call hands its own method and its two arguments to the inherited Send.
 */
using System.Reflection;
using CyveZo.App.Accessory.Enums;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Settings written to an accessory.
    /// </summary>
    public interface IAccessorySettingEvent : ITrackingEvent
    {
        void AccessoryAuracastState(AccessoryType accessoryType, bool encryptionEnabled);
    }

    public class AccessorySettingEvent : GandalfEvent, IAccessorySettingEvent
    {
        public AccessorySettingEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        /// <summary>
        /// GetCurrentMethod yields this method's own MethodBase, so renaming it or changing its
        /// parameters changes what Send receives.
        /// </summary>
        public void AccessoryAuracastState(AccessoryType accessoryType, bool encryptionEnabled)
            => Send(MethodBase.GetCurrentMethod(), accessoryType, encryptionEnabled);
    }
}

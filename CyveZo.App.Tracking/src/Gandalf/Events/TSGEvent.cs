/*
 * Reports generator settings changed for one program: both cutoff frequencies, the SetNatucyveZo
 * value and the sound variation. Each method forwards program index, environment and the new value
 * as a string, with the running method, to the inherited Send; only the two cutoff methods add the
 * sound type.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Tinnitus sound generator settings.
    /// </summary>
    public interface ITSGEvent : ITrackingEvent
    {
        /// <summary>
        /// The frequency arrives as a string and is passed on as given, so any formatting happens
        /// in the caller.
        /// </summary>
        void SetHighCutoffFrequency(uint programIndex, uint environmentId, string value, string soundType);
        void SetLowCutoffFrequency(uint programIndex, uint environmentId, string value, string soundType);
        void SetNatucyveZo(uint programIndex, uint environmentId, string value);
        void SetSoundVariation(uint programIndex, uint environmentId, string value);
    }

    public class TSGEvent : GandalfEvent, ITSGEvent
    {
        public TSGEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void SetHighCutoffFrequency(uint programIndex, uint environmentId, string value, string soundType)
            => Send(MethodBase.GetCurrentMethod(), programIndex, environmentId, value, soundType);

        public void SetLowCutoffFrequency(uint programIndex, uint environmentId, string value, string soundType)
            => Send(MethodBase.GetCurrentMethod(), programIndex, environmentId, value, soundType);

        public void SetNatucyveZo(uint programIndex, uint environmentId, string value)
            => Send(MethodBase.GetCurrentMethod(), programIndex, environmentId, value);

        public void SetSoundVariation(uint programIndex, uint environmentId, string value)
            => Send(MethodBase.GetCurrentMethod(), programIndex, environmentId, value);
    }
}

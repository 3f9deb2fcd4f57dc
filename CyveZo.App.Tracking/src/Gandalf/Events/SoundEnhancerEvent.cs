/*
 * Reports use of the sound enhancer for one program: opening it, gain moves, noise and speech
 * focus settings, and a reset. Every method forwards its parameters in declared order, with the
 * running method, to the inherited Send, and none checks or changes a value. Environment and
 * program index come first in Accessed and Reset but after the changed values in the other three.
 */
using System.Reflection;
using CyveZo.App.Tracking.Events;

namespace CyveZo.App.Tracking.Gandalf.Events
{
    /// <summary>
    /// Use of the sound enhancer: opening it, gain, noise and speech focus changes, reset.
    /// </summary>
    public interface ISoundEnhancerEvent : ITrackingEvent
    {
        void Accessed(uint environmentId, uint programIndex, bool isInFavorite);
        /// <summary>
        /// All six gain values are sent even when a band did not move, e.g. raising treble from 2
        /// to 4 with bass at 1 sends oldBass 1, newBass 1, oldTreble 2 and newTreble 4.
        /// </summary>
        void GainChange(int oldBass, int newBass, int oldMiddle, int newMiddle, int oldTreble, int newTreble, uint programIndex, uint environmentId, bool isInFavorite, string source);
        /// <summary>
        /// Noise and speech focus values are strings and are passed on without any mapping.
        /// </summary>
        void NoiseChanged(string value, uint programIndex, uint environmentId, bool isInFavorite, string source);
        void SpeechFocusChanged(string value, uint programIndex, uint environmentId, bool isInFavorite, string source);
        void Reset(uint environmentId, uint programIndex, bool isInFavorite);
    }

    public class SoundEnhancerEvent : GandalfEvent, ISoundEnhancerEvent
    {
        public SoundEnhancerEvent(IEventTracker eventTracker)
            : base(eventTracker)
        {
        }

        public void Accessed(uint environmentId, uint programIndex, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), environmentId, programIndex, isInFavorite);

        public void GainChange(int oldBass, int newBass, int oldMiddle, int newMiddle, int oldTreble, int newTreble, uint programIndex, uint environmentId, bool isInFavorite, string source)
            => Send(MethodBase.GetCurrentMethod(), oldBass, newBass, oldMiddle, newMiddle, oldTreble, newTreble, programIndex, environmentId, isInFavorite, source);

        public void NoiseChanged(string value, uint programIndex, uint environmentId, bool isInFavorite, string source)
            => Send(MethodBase.GetCurrentMethod(), value, programIndex, environmentId, isInFavorite, source);

        public void SpeechFocusChanged(string value, uint programIndex, uint environmentId, bool isInFavorite, string source)
            => Send(MethodBase.GetCurrentMethod(), value, programIndex, environmentId, isInFavorite, source);

        public void Reset(uint environmentId, uint programIndex, bool isInFavorite)
            => Send(MethodBase.GetCurrentMethod(), environmentId, programIndex, isInFavorite);
    }
}

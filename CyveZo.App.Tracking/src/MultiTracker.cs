/*
 * Forwards one tracking interface to a list of native trackers: each Event call goes to every
 * registered tracker in turn, and enable state is set on all of them and read back from them. The
 * constructor flag is set only once and decides the state each newly added tracker starts in:
 * Unknown when tracking is on, Disabled when off. Each tracker is held once, by equality, and a
 * removed tracker is disabled as it leaves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.App.Tracking
{
    public class MultiTracker : IMultiTracker
    {
        private bool _isTrackingEnabled;
        private readonly List<INativeTracker> _nativeTrackers = new List<INativeTracker>();

        public MultiTracker(bool isTrackingEnabled, params INativeTracker[] nativeTrackers)
        {
            _isTrackingEnabled = isTrackingEnabled;
            // Each add runs its Contains check, Add and Initialize before its first await, so the
            // list is filled before the constructor returns and a tracker passed twice is added
            // only once.
            Task.WhenAll(nativeTrackers.Select(AddNativeTrackerAsync));
        }

        public async Task AddNativeTrackerAsync(INativeTracker nativeTracker)
        {
            if (!_nativeTrackers.Contains(nativeTracker))
            {
                _nativeTrackers.Add(nativeTracker);
                nativeTracker.Initialize();
                NativeTrackerEnabled nativeTrackerEnabled = _isTrackingEnabled ? NativeTrackerEnabled.Unknown : NativeTrackerEnabled.Disabled;
                await nativeTracker.SetEnabledAsync(nativeTrackerEnabled);
            }
        }
        

        public async Task RemoveNativeTrackerAsync(INativeTracker nativeTracker)
        {
            if (_nativeTrackers.Contains(nativeTracker))
            {
                _nativeTrackers.Remove(nativeTracker);
                await nativeTracker.SetEnabledAsync(NativeTrackerEnabled.Disabled);
            }
        }

        public void Event(IEventType eventType)
        {
            // Sends an empty dictionary rather than null, so trackers get a non-null map from this
            // overload.
            Event(eventType, new Dictionary<string, string>());
        }

        public void Event(IEventType eventType, string key, string value)
        {
            Event(eventType, new Dictionary<string, string> { { key, value }});
        }

        public void Event(IEventType eventType, Dictionary<string, string> eventData)
        {
            foreach (IEventTracker tracker in _nativeTrackers)
            {
                tracker.Event(eventType, eventData);
            }
        }

        /// <summary>
        /// Trackers were already initialized when added, so this calls Initialize on each of them a
        /// second time.
        /// </summary>
        public void Initialize()
        {
            foreach (INativeTracker nativeTracker in _nativeTrackers)
            {
                nativeTracker.Initialize();
            }
        }

        public async Task<NativeTrackerEnabled> IsEnabledAsync()
        {
            // Starts at Enabled, so an empty list reports Enabled. Otherwise the result is the
            // last tracker's answer, unless one reports Disabled, which ends the loop. For the
            // answers Unknown then Enabled the result is Enabled.
            NativeTrackerEnabled nativeTrackerEnabled = NativeTrackerEnabled.Enabled;
            foreach (INativeTracker nativeTracker in _nativeTrackers)
            {
                nativeTrackerEnabled = await nativeTracker.IsEnabledAsync();
                if (nativeTrackerEnabled == NativeTrackerEnabled.Disabled)
                {
                    break;
                }
            }
            return nativeTrackerEnabled;
        }

        public async Task SetEnabledAsync(NativeTrackerEnabled enabled)
        {
            foreach (INativeTracker nativeTracker in _nativeTrackers)
            {
                await nativeTracker.SetEnabledAsync(enabled);
            }            
        }
    }
}

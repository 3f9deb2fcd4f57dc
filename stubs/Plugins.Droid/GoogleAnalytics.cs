// Stand-in for Plugin.GoogleAnalytics (not served): page and event hits, kept and not sent.
using System.Collections.Generic;
using Android.Content;

namespace Plugin.GoogleAnalytics
{
    public interface IGoogleAnalytics
    {
        void TrackEvent(string category, string action, string label);

        void TrackPage(string pageName);
    }

    /// <summary>
    /// Until Init gives a tracking id, hits are dropped; after it they are kept as unsent.
    /// </summary>
    public class GoogleAnalyticsImplementation : IGoogleAnalytics
    {
        private readonly List<string> _hits = new List<string>();

        public string TrackingId { get; private set; }

        public static void Init(string trackingId, Context context)
        {
            ((GoogleAnalyticsImplementation)CrossGoogleAnalytics.Current).TrackingId = trackingId;
        }

        public void TrackEvent(string category, string action, string label)
        {
            Keep("event", category, action, label);
        }

        public void TrackPage(string pageName)
        {
            Keep("page", pageName);
        }

        private void Keep(params string[] hit)
        {
            lock (_hits)
            {
                if (TrackingId != null)
                {
                    _hits.Add(string.Join("|", hit));
                }
            }
        }
    }

    public static class CrossGoogleAnalytics
    {
        public static IGoogleAnalytics Current { get; } = new GoogleAnalyticsImplementation();
    }
}

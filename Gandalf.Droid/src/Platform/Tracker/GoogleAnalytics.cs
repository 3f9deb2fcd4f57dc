/*
 * Tracker backed by the Google Analytics plugin. Initialize passes the tracking ID from the
 * ResourceManager string "GoogleAnalyticsID" and the context to the plugin, and Event and Page
 * then forward to CrossGoogleAnalytics.Current. The profile, dimension, opt-in, token and
 * authentication members do nothing.
 */
using System.Collections.Generic;
using System.Resources;
using Android.Content;
using Common;
using Common.Tracking;
using Plugin.GoogleAnalytics;

namespace Gandalf.Droid.Platform.Tracker
{
    public class GoogleAnalytics : ITracker
    {
        private readonly Context _context;

        public GoogleAnalytics(Context context)
        {
            _context = context;
        }

        public void Initialize()
        {
            Plugin.GoogleAnalytics.GoogleAnalyticsImplementation.Init(Singleton.GetSingleton<ResourceManager>().GetString("GoogleAnalyticsID"), _context);
        }

        public void Event(string category, string activityType, string attrib, Dictionary<string, string> eventData = null)
        {
            // activityType is not sent. attrib is the second argument, and eventData reaches the
            // plugin only as the string TrackHelper.GetLine builds from it.
            CrossGoogleAnalytics.Current.TrackEvent(category, attrib, TrackHelper.GetLine(eventData));
        }

        public void Page(string pageNameToTrack)
        {
            CrossGoogleAnalytics.Current.TrackPage(pageNameToTrack);
        }

        public string CreateAuthentication(string firstName, string lastName, string email, string phoneNumber)
        {
            // This tracker has no authentication key, so callers get null.
            return null;
        }

        public void ForEveryEvent(string name, string value)
        {

        }

        public void PushToken(object token)
        {
        }

        public void Set(string name, string value)
        {
        }

        public bool TrackInDemoMode()
        {
            // if we are not tracking in demo mode....then we will not track if demo mode is true
            return !TrackHelper.DemoMode;
        }

        public void SetCustomDimension(string val, UserDimension dimension)
        {
        }

        public void SetUserProfile(string val, string attrib)
        {
        }

        public void SetOptedIn(bool analyticsAvailable)
        {
        }
    }
}

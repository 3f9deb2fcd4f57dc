/*
 * Sends app events and named tracking events to App Center Analytics, and maps a three-state
 * enable setting onto the Analytics switch plus App Center's network permission. The constructor
 * registers Analytics for the shared start, and Initialize starts App Center with the stored key,
 * so a tracker or reporter constructed after the first Initialize call adds nothing to the started
 * services.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using CyveZo.App.Tracking;
using Cyvezo.App.SimpleTracker;
using Microsoft.AppCenter;

namespace CyveZo.App.Diagnostics.AppCenter.Tracking
{
  public class AppCenterTracker : INativeTracker, IEventTracker, ISimpleTracker
  {
    private readonly string _appKey;
    public AppCenterTracker(string appKey)
    {
      AppCenterInit.Add<Microsoft.AppCenter.Analytics.Analytics>();

      _appKey = appKey;
    }

    public void Event(IEventType eventType)
    {
      Event(eventType, null);
    }

    public void Event(IEventType eventType, string key, string value)
    {
      Event(eventType, new Dictionary<string, string>
      {
        { key, value}
      });
    }

    public virtual void Event(IEventType eventType, Dictionary<string, string> eventData)
    {
      Analytics.TrackEvent(eventType.Name, eventData);
    }

    public void Initialize()
    {
      AppCenterInit.Initialize(_appKey);
    }

    public async Task<NativeTrackerEnabled> IsEnabledAsync()
    {
      if (await Analytics.IsEnabledAsync())
      {
        // If Analytics is enabled but network requests are blocked, the result is OfflineOnly
        // rather than Enabled.
        return Microsoft.AppCenter.AppCenter.IsNetworkRequestsAllowed
          ? NativeTrackerEnabled.Enabled
          : NativeTrackerEnabled.OfflineOnly;
      }

      return NativeTrackerEnabled.Disabled;
    }

    public Task SetEnabledAsync(NativeTrackerEnabled enabled)
    {
      // Only Enabled allows network requests. OfflineOnly keeps Analytics on while sending is
      // blocked, and Disabled turns Analytics off.
      Microsoft.AppCenter.AppCenter.IsNetworkRequestsAllowed = enabled == NativeTrackerEnabled.Enabled;
      return Analytics.SetEnabledAsync(enabled != NativeTrackerEnabled.Disabled);
    }

    public void Track(string eventName)
    {
    }

    public void Track(string eventName, string key, string value)
    {
    }

    public virtual void Track(string eventName, IDictionary<string, string> values)
    {
      Analytics.TrackEvent(eventName, values);
    }
  }
}

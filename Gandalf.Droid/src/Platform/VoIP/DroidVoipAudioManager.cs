/*
 * Lets shared VoIP code switch call audio between speaker and Bluetooth and learn when the route
 * changes. It works through the connection held in
 * VoipCallConnectionService.CurrentVoipCallConnection. The constructor subscribes to that
 * connection's CallAudioStateChanged, so the connection must already exist when this manager is
 * built, and Dispose removes the subscription. Route changes reported by Telecom are translated to
 * VoipAudioRoute values and raised as VoipAudioRouteChanged. RouteAudio records a tracking event
 * with the current and the requested route, then asks the connection to switch.
 */
using System;

using Android.Bluetooth;
using Android.OS;
using Android.Support.V4.Content;
using Android.Telecom;
using Common.Logging;
using Gandalf.Helpers;
using Gandalf.Managers.VoipManager;
using MvvmCross.Platform;
using Common;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using Application = Android.App.Application;

namespace Gandalf.Droid.Platform.VoIP
{
    public class DroidVoipAudioManager : IVoipAudioManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidVoipAudioManager>();
        private readonly ITracker _tracker;
        /// <summary>
        /// Set once in the constructor. It is true only when a streaming manager is passed and the
        /// phone, the hearing system and the bonding all report support. It is sent with each
        /// route-change tracking event.
        /// </summary>
        private bool isASHASystem;

        public DroidVoipAudioManager(ITracker tracker, IDirectStreamingManager directStreamingManager = null)
        {
            VoipCallConnectionService.CurrentVoipCallConnection.CallAudioStateChanged +=
                OnCallAudioStateChanged;
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
            if (directStreamingManager != null)
            {
                isASHASystem = directStreamingManager.IsMobileDeviceSupportingStreaming() &&
                                       directStreamingManager.IsHearingSystemSupportingStreaming() &&
                                       directStreamingManager.IsHearingAidsBondedAsAsha();
            }
        }

        public event EventHandler<VoipAudioRoute> VoipAudioRouteChanged;

        public void Dispose()
        {
            if (VoipCallConnectionService.CurrentVoipCallConnection != null)
                if (VoipCallConnectionService.CurrentVoipCallConnection.CallAudioStateChanged != null)
                    VoipCallConnectionService.CurrentVoipCallConnection.CallAudioStateChanged -=
                        OnCallAudioStateChanged;
        }

        public void RouteAudio(VoipAudioRoute audioRoute)
        {
            logger.Debug("RouteAudio: {0}", audioRoute.ToString());

            // Below API 26 the method returns after logging, before any tracking event or route
            // change.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                logger.Info("No audio routing in Android 7.1 and below.");
                return;
            }
            
            // The first value is the route Telecom reports before the switch. For example,
            // Earpiece is recorded with the requested Speaker.
            _tracker.GetEvent<ILiveAssistanceEvent>()
                .AudioRouteWasChanged(VoipCallConnectionService.CurrentVoipCallConnection.CallAudioState.Route.ToString(), audioRoute.ToString(), isASHASystem);

            switch (audioRoute)
            {
                case VoipAudioRoute.Bluetooth:
                    VoipCallConnectionService.CurrentVoipCallConnection.SetAudioRoute(CallAudioRoute.Bluetooth);
                    break;
                case VoipAudioRoute.Speaker:
                    VoipCallConnectionService.CurrentVoipCallConnection.SetAudioRoute(CallAudioRoute.Speaker);
                    break;
                // Only Bluetooth and Speaker are mapped. Any other value throws, and by then the
                // tracking event has already been sent.
                default:
                    throw new ArgumentOutOfRangeException(nameof(audioRoute), audioRoute, null);
            }
        }

        private void OnCallAudioStateChanged(object sender, CallAudioState e)
        {
            logger.Debug("OnCallAudioStateChanged: {0}", e.Route);
            // Other routes, such as earpiece or a wired headset, raise no event, so subscribers
            // are not told when audio moves to them.
            switch (e.Route)
            {
                case CallAudioRoute.Speaker:
                    VoipAudioRouteChanged?.Invoke(this,
                        VoipAudioRoute.Speaker);
                    break;
                case CallAudioRoute.Bluetooth:
                    VoipAudioRouteChanged?.Invoke(this,
                        VoipAudioRoute.Bluetooth);
                    break;
            }
        }
    }
}

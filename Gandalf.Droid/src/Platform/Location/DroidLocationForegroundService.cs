/*
 * Keeps one ongoing foreground notification (id 120) that shows which hearing program is selected
 * and whether the hearing instruments are connected. OnCreate registers the notification channels,
 * starts the foreground notification and then subscribes to program-selection changes and to
 * PropertyChanged on the left and right instruments. Each handler changes the shared
 * _notificationBuilder and then republishes it under the same id, replacing what is shown. A start
 * command carrying the stop action stops the service. OnDestroy removes the subscriptions and, if
 * the last start command set the application-stop extra, kills the whole process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Common.Logging;
using Model;
using MvvmCross.Platform;
using Resources;
using Application = Android.App.Application;
using IHearingModel = Model.IHearingModel;

namespace Gandalf.Droid.Platform.Location
{
    [Service(Label = "DroidLocationForegroundService", ForegroundServiceType = Android.Content.PM.ForegroundService.TypeLocation | Android.Content.PM.ForegroundService.TypeConnectedDevice)]
    public class DroidLocationForegroundService : Service
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidLocationForegroundService>();

        /// <summary>
        /// Intent action checked in OnStartCommand to stop the service. It is prefixed with the
        /// package name so it belongs to this app, and it is the action used by the notification's
        /// Close button.
        /// </summary>
        public static readonly string RequestServiceStop = Application.Context.PackageName + ".request_service_stop";
        /// <summary>
        /// Boolean extra key read from every start command. When its value is true, OnDestroy kills
        /// the process after the service stops.
        /// </summary>
        private readonly string _requestApplicationStop = Application.Context.PackageName + ".request_application_stop";

        private readonly IHearingModel _hearingModel;

        private readonly IProgramManager _programManager;

        private string _appName;
        private const int NotificationId = 120;

        /// <summary>
        /// One builder shared by every update. Each update changes only some fields before
        /// PublishNotification rebuilds it, so any field an update does not set keeps its earlier
        /// value.
        /// </summary>
        private NotificationCompat.Builder _notificationBuilder;
        /// <summary>
        /// Decoded asynchronously as the last step of OnCreate. Until decoding finishes, a warning
        /// update sets a null large icon.
        /// </summary>
        private Bitmap _alertBitmap;

        private const string ProgramChangeChannelId = "program.channel.gn.com";
        private const string ProgramChannelNotificationName = "Program Change Events";

        private const string ConnectedChannelId = "connected.channel.gn.com";
        private const string ConnectedChannelNotificationName = "Connected Events";

        private const string DisconnectedChannelId = "disconnected.channel.gn.com";
        private const string DisconnectedChannelNotificationName = "Disconnected Events";

        /// <summary>
        /// Starts as null, so the first program-change event that reports an index is always
        /// processed.
        /// </summary>
        private ProgramIndex? _lastSelectedProgramIndex;

        private bool _stopApplication;

        private bool _serviceStarted;

        /// <summary>
        /// The singletons are resolved from MvvmCross when Android creates the service, so they
        /// must be registered before the service is started.
        /// </summary>
        public DroidLocationForegroundService()
        {
            _hearingModel = Mvx.GetSingleton<IHearingModel>();
            _programManager = Mvx.GetSingleton<IProgramManager>();
        }

        /// <summary>
        /// The order matters. StartForegroundInternally creates _notificationBuilder before any
        /// handler that uses it is subscribed, and the bitmap await comes last so it cannot delay
        /// those steps.
        /// </summary>
        public override async void OnCreate()
        {
            _appName = GetString(Resource.String.Gandalf);

            RegisterNotificationChannels();

            StartForegroundInternally();

            _programManager.ProgramSelectionChangedWithSrc += ProgramManagerOnProgramSelectionChangedWithSrc;

            _hearingModel.LiveHearingSystem.HILeft.PropertyChanged += LiveHearingSystem_PropertyChanged;
            _hearingModel.LiveHearingSystem.HIRight.PropertyChanged += LiveHearingSystem_PropertyChanged;

            _alertBitmap = await BitmapFactory.DecodeResourceAsync(Resources, Resource.Drawable.inactive_hi);
        }

        /// <summary>
        /// Updates the notification title when the selected program changes. Repeated events for
        /// the same program index are ignored.
        /// </summary>
        private void ProgramManagerOnProgramSelectionChangedWithSrc(object sender, EventArgs args)
        {
            // If the index has not changed, nothing is updated or published.
            if (_lastSelectedProgramIndex == _programManager.GetCurrentSelectedProgramIndex())
            {
                return;
            }
            _lastSelectedProgramIndex = _programManager.GetCurrentSelectedProgramIndex();

            // The args must be a ProgramTriggerSourceEventArgs; any other type throws here. A
            // geofence-triggered change formats the program name into the location-activated text,
            // and any other source shows the plain name, or an empty string when the name is null.
            var currentProgram = ((ProgramTriggerSourceEventArgs) args).ProgramTriggerSource == ProgramTriggerSource.Geofence
                ? string.Format(Strings.ServiceNotificationLocationActivated, _programManager.ProgramName)
                : (_programManager.ProgramName ?? "");

            UpdateProgramNotificationStatus(currentProgram);
            PublishNotification();
        }

        /// <summary>
        /// Reacts only to changes of the State property of a HearingInstrument sender. Changes to
        /// other properties, and senders of any other type, are ignored.
        /// </summary>
        private void LiveHearingSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var hearingInstrument = sender as HearingInstrument;

            if (hearingInstrument == null)
            {
                return;
            }

            if (e.PropertyName == nameof(hearingInstrument.State))
            {
                // Transitions into Disconnecting or Missing leave the notification as it is.
                if (hearingInstrument.State == HearingInstrumentState.Disconnecting ||
                    hearingInstrument.State == HearingInstrumentState.Missing)
                {   
                    return;
                }
                var connectionStateString = GetConnectionStateString(hearingInstrument);
                // The title is reset to the app name when no instrument is connected. The warning
                // style is used when the live hearing system reports any connectivity issue.
                UpdateConnectivityNotificationStatus(connectionStateString, !_hearingModel.LiveHearingSystem.AnyConnectedHearingInstruments(), _hearingModel.LiveHearingSystem.AnyConnectivityIssues());
                PublishNotification();
            }
        }

        /// <summary>
        /// Maps instrument states to the notification's connection text. For a dual configuration
        /// the argument is ignored and both sides are read directly.
        /// </summary>
        private string GetConnectionStateString(IHearingInstrument hearingInstrument)
        {
            if (_hearingModel.LiveHearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Dual)
            {
                var left = _hearingModel.LiveHearingSystem.HILeft.State;
                var right = _hearingModel.LiveHearingSystem.HIRight.State;
                // In the dual branch Idle is treated as the connected state. For example, left
                // Idle with right Connecting gives the disconnected-right text, and both sides
                // Idle gives the connected text.
                if (left == HearingInstrumentState.Idle)
                {
                    if (right != HearingInstrumentState.Idle)
                    {
                        return Strings.ServiceNotificationDisconnectedRight;
                    }
                    return Strings.ServiceNotificationConected;
                }

                // Here the left side is not Idle. A right side that is also not Idle gives the
                // general disconnected text; a right side that is Idle means only the left side is
                // out.
                if (right != HearingInstrumentState.Idle)
                {
                    return Strings.ServiceNotificationDisconnected;
                }
                return Strings.ServiceNotificationDisconnectedLeft;
            }

            // For a non-dual configuration only the Connected state counts as connected; Idle and
            // every other state give the disconnected text.
            if (hearingInstrument.State == HearingInstrumentState.Connected)
            {
                return Strings.ServiceNotificationConectedMonaural;
            }
            return Strings.ServiceNotificationDisconnected;
        }

        /// <summary>
        /// Creates the three channels the builder switches between. The program and connected
        /// channels use Low importance and the disconnected channel uses Default.
        /// </summary>
        private void RegisterNotificationChannels()
        {
            // Notification channels exist only from API 26 (O) onward, so on older versions
            // nothing is registered.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager manager = (NotificationManager)GetSystemService(NotificationService);

                var notificationChannelProgramChange = new NotificationChannel(ProgramChangeChannelId,
                    ProgramChannelNotificationName, NotificationImportance.Low);

                var notificationChannelConnected = new NotificationChannel(ConnectedChannelId,
                    ConnectedChannelNotificationName, NotificationImportance.Low);

                var notificationChannelDisconnected = new NotificationChannel(DisconnectedChannelId,
                    DisconnectedChannelNotificationName, NotificationImportance.Default);

                manager?.CreateNotificationChannel(notificationChannelProgramChange);
                manager?.CreateNotificationChannel(notificationChannelConnected);
                manager?.CreateNotificationChannel(notificationChannelDisconnected);
            }
        }

        /// <summary>
        /// Called from both OnCreate and OnStartCommand. The flag makes sure StartForeground and
        /// the default notification build run only once while the service is running.
        /// </summary>
        private void StartForegroundInternally()
        {
            if (!_serviceStarted)
            {
                StartForeground(NotificationId, GetDefaultNotification());
                _serviceStarted = true;
                logger.Info("Service started");
            }
        }

        /// <summary>
        /// Every start command first ensures the foreground notification is showing, then checks
        /// whether the intent asks the service to stop.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            StartForegroundInternally();
            logger.Trace("OnStartCommand flags: {0}, startId: {1}, action: {2}", flags, startId);

            // The intent can be null, for example when the system delivers a start without one; in
            // that case the service just keeps running.
            if (intent != null)
            {
                var stopService = intent.Action == RequestServiceStop;
                // This is read on every non-null start command with a default of false, so a later
                // start without the extra clears an earlier request to stop the application.
                _stopApplication = intent.GetBooleanExtra(_requestApplicationStop, false);

                // Both paths return NotSticky, so the system does not recreate the service with a
                // null intent after killing it.
                if (stopService)
                {
                    StopForegroundService();
                    return StartCommandResult.NotSticky;
                }
            }

            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Binding is not supported; the service is controlled only through start commands.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;

        /// <summary>
        /// StopSelf makes Android call OnDestroy. Resetting the flag lets a later start show the
        /// foreground notification again.
        /// </summary>
        private void StopForegroundService()
        {
            logger.Info("Service requested to be stopped");
            StopSelf();
            _serviceStarted = false;
        }

        /// <summary>
        /// Unsubscribes first so no handler touches the builder during shutdown, then optionally
        /// ends the process. Any exception from Kill is logged and not rethrown.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            UnregisterReceivers();

            try
            {
                if (_stopApplication)
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            catch (System.Exception e)
            {
                logger.Info(e, "Exception occured while trying to close fragments in LiveSupportActivity");
            }
        }

        private void UnregisterReceivers()
        {
            _programManager.ProgramSelectionChangedWithSrc -= ProgramManagerOnProgramSelectionChangedWithSrc;

            _hearingModel.LiveHearingSystem.HILeft.PropertyChanged -= LiveHearingSystem_PropertyChanged;
            _hearingModel.LiveHearingSystem.HIRight.PropertyChanged -= LiveHearingSystem_PropertyChanged;
        }

        /// <summary>
        /// Builds the first notification and stores the builder that every later update changes.
        /// </summary>
        private Notification GetDefaultNotification()
        {
            Intent closeIntent = new Intent(this, typeof(DroidLocationForegroundService));
            closeIntent.SetAction(RequestServiceStop);
            closeIntent.PutExtra(_requestApplicationStop, true);
            // The Close action starts this same service with the stop action and the
            // application-stop extra set to true, so tapping it stops the service and then kills
            // the process in OnDestroy. UpdateCurrent replaces the extras of an existing matching
            // pending intent.
            PendingIntent closeAction = PendingIntent.GetService(this, 0, closeIntent, PendingIntentFlags.UpdateCurrent);

            Intent intentGetApp = new Intent(this, typeof(MainActivity));
            // Tapping the notification body opens MainActivity.
            PendingIntent contentIntent = PendingIntent.GetActivity(this, 0, intentGetApp, 0);

            // First() throws if the live hearing system lists no instruments. The chosen
            // instrument matters only in the non-dual case.
            var connectionStateString = GetConnectionStateString(_hearingModel.LiveHearingSystem.HearingInstruments.First());
            // The builder starts on the program channel at low priority. SetOngoing keeps the
            // notification from being swiped away.
            _notificationBuilder = new NotificationCompat.Builder(this, ProgramChangeChannelId)
                .AddAction(Resource.Drawable.geofence_cancel, Strings.ServiceNotificationClose, closeAction)
                .SetContentTitle(_appName)
                .SetContentText(connectionStateString)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetCategory(NotificationCompat.CategoryEvent)
                .SetContentIntent(contentIntent)
                .SetOngoing(true)
                .SetPriority(NotificationCompat.PriorityLow);

            return _notificationBuilder.Build();
        }

        /// <summary>
        /// Applies a connection-state change to the builder. When the warning style is chosen, the
        /// notification moves to the Default-importance disconnected channel with high priority and
        /// the alert bitmap.
        /// </summary>
        private void UpdateConnectivityNotificationStatus(string connectionStatus, bool clearProgramInfo = false,
            bool showWarningIcon = false)
        {
            logger.Trace("UpdateConnectivityNotificationStatus connectionStatus: {0}, clearProgramInfo: {1}, showWarningIcon: {2}", connectionStatus, clearProgramInfo, showWarningIcon);
            _notificationBuilder.SetChannelId(showWarningIcon ? DisconnectedChannelId : ConnectedChannelId);
            _notificationBuilder.SetContentText(connectionStatus);
            _notificationBuilder.SetPriority(showWarningIcon ? NotificationCompat.PriorityHigh :
                NotificationCompat.PriorityLow);
            // Passing null removes any warning icon left over from an earlier disconnected state.
            _notificationBuilder.SetLargeIcon(showWarningIcon ? _alertBitmap : null);
            // Stamps the current time so the notification shows when the connection state last
            // changed.
            _notificationBuilder.SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());

            // Resetting the title drops the program name written by
            // UpdateProgramNotificationStatus, because a program means nothing with no instrument
            // connected.
            if (clearProgramInfo)
            {
                _notificationBuilder.SetContentTitle(_appName);
            }
        }

        /// <summary>
        /// Posting under the same NotificationId as StartForeground replaces the foreground
        /// notification instead of adding a second one.
        /// </summary>
        private void PublishNotification()
        {
            var notificationManager = Android.Support.V4.App.NotificationManagerCompat.From(this);
            notificationManager.Notify(NotificationId, _notificationBuilder.Build());
        }

        /// <summary>
        /// Puts the program text in the title and moves the notification back to the low-importance
        /// program channel. The content text and large icon stay as the last connectivity update
        /// left them.
        /// </summary>
        private void UpdateProgramNotificationStatus(string programText)
        {
            logger.Trace("UpdateProgramNotificationStatus currentProgram: {0}", programText);
            _notificationBuilder.SetChannelId(ProgramChangeChannelId);
            _notificationBuilder.SetContentTitle(programText);
            _notificationBuilder.SetPriority(NotificationCompat.PriorityLow);
        }
    }
}

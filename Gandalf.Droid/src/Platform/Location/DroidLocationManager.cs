/*
 * Handles the Android side of favourite locations. It builds geofence regions for saved
 * favourites. When a region is entered, it either shows an in-app dialog or posts a system
 * notification whose tap broadcasts an action back to the app. A random token carried in that
 * broadcast must match the last one issued before the favourite's program change runs. The current
 * favourite, the token and the two receivers are shared state: PostNotification and SetupDialog
 * set them, and the receiver consumes them.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Support.V4.App;
using Common.Logging;
using Gandalf.Favorites;
using Gandalf.Classes;
using Gandalf.Extensions;
using Gandalf.Location;
using Gandalf.ViewModels;
using MvvmCross.Platform;
using Persistence;
using Plugin.Geofence.Abstractions;
using Plugin.Geolocator.Abstractions;
using CyveZo.App.Tracking;
using System;
using System.Linq;
using System.Security.Cryptography;
using Gandalf.Droid.Platform.Notifications;

namespace Gandalf.Droid.Platform.Location
{
    public class DroidLocationManager : AbstractLocationManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidLocationManager>();

        private const string ACTION_ACTIVATE = "dk.galrolia.ActivateFavourite";
        private const string ACTION_DONT_ACTIVATE = "dk.galrolia.dontActivateFavourite";
        private const string EXTRA_TOKEN = "dk.galrolia.ActivateFavouriteToken";

        /// <summary>
        /// Static so the receiver can compare against it. It holds only the token of the latest
        /// notification and is cleared after one successful use.
        /// </summary>
        private static string notificationToken;

        private Android.Content.Context context;
        /// <summary>
        /// Static and shared by every instance; OnReceive unregisters and clears both, whichever
        /// action arrives first.
        /// </summary>
        private static NotificationReceiver activateFavourite;
        private static NotificationReceiver dontActivateFavourite;
        private Favorite favorite;
        /// <summary>
        /// Read by the receiver as the id of the notification to cancel.
        /// </summary>
        public int notificationId = 132;

        public DroidLocationManager(IFavoriteExecuter favoriteExecuter, ICrossPlatformPermissions crossPlatformPermissions, ITracker tracker) : base(favoriteExecuter, crossPlatformPermissions, tracker)
        {
            context = Android.App.Application.Context;
        }

        public override GeofenceCircularRegion CreateGeoFenceregion(int Id, double latitude, double longitude)
        {
            // Read on every call, so a change to the auto-update setting applies to regions
            // created afterwards. The region's eighth argument is its negation: true unless
            // auto-update is on.
            var autoupdate = Mvx.GetSingleton<IPersistenceManager>().GetFavoritesAutoUpdate(hearingModel.DemoMode);

            // A circle of the region radius (50 metres), keyed by the favourite id as a string.
            return new Plugin.Geofence.Abstractions.GeofenceCircularRegion(Id.ToString(), latitude, longitude, Distance.RegionRadius, true,
                                                                           true, false, !(autoupdate == true), false, false,
                                                                           false, false)
            {
                NotificationEntryMessage = string.Format(Resources.Strings.FavoriteEnteredRegionLocalNotification)
            };
        }

        /// <summary>
        /// Shows an in-app dialog naming the favourite; OK changes to its program and Cancel calls
        /// the base cancel handler. The commands read the favorite field when pressed, so a later
        /// SetupDialog or PostNotification before the press changes which favourite OK applies.
        /// </summary>
        public override void SetupDialog(Favorite mfavorite)
        {
            this.favorite = mfavorite;
            var title = new StringsIds("FavoriteEnteredRegionNotification").Format(favorite.FriendlyName);
            var ok = new MvvmCross.Core.ViewModels.MvxCommand(() => { base.FavoriteRegionEnteredChangeProgram(favorite); });
            var cancel = new MvvmCross.Core.ViewModels.MvxCommand(() => { base.FavoriteRegionEnteredChangeProgramCancel(); });

            DialogViewModel.ShowDialog(new StringsIds(),
                                       title,
                                       new DialogButtonViewModel[] { DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("FavoriteDetailsButtonOK"), ok, true), DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("FavoriteDetailsButtonCancel"), cancel, true) },
                                       UITestIDs.DialogBoxFavoriteEntered);
        }

        /// <summary>
        /// Registers fresh receivers for both actions before posting, replacing the static
        /// references. They stay registered until one of the two broadcasts arrives.
        /// </summary>
        public override void PostNotification(Favorite mfavorite)
        {
            this.favorite = mfavorite;
            activateFavourite = new NotificationReceiver(context, this);
            context.RegisterReceiver(activateFavourite, new IntentFilter(ACTION_ACTIVATE));
            dontActivateFavourite = new NotificationReceiver(context, this);
            context.RegisterReceiver(dontActivateFavourite, new IntentFilter(ACTION_DONT_ACTIVATE));

            SendNotification();
        }

        public override bool AppIsInBackground()
        {
            return !IsAppForground();
        }

        /// <summary>
        /// The app counts as foreground when some running process with its uid has Foreground
        /// importance. A process that is only visible, or running a service, counts as background.
        /// </summary>
        public bool IsAppForground()
        {
            var activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);

            var appProcesses = activityManager.RunningAppProcesses;

            return appProcesses.Any(p => p.Uid == context.ApplicationInfo.Uid && p.Importance == Importance.Foreground);
        }

        private void SendNotification()
        {
            var contentText = Resources.Strings.FavoriteEnteredRegionLocalNotification;
            var title = context.Resources.GetString(Resource.String.app_name_long);

            var intent = new Intent(context, typeof(MainActivity)).AddFlags(ActivityFlags.ClearTop);
            // A new token is made for each notification, saved statically and sent as an extra, so
            // OnReceive acts only on the intent from the latest notification.
            notificationToken = CreateNotificationToken();
            var activateIntent = new Intent(ACTION_ACTIVATE)
                .SetPackage(context.PackageName)
                .PutExtra(EXTRA_TOKEN, notificationToken);
            // Request code 0 with UpdateCurrent reuses the same PendingIntent and replaces its
            // extras, so tapping an older notification also carries the newest token.
            var pendingIntent = PendingIntent.GetBroadcast(context, 0, activateIntent, PendingIntentFlags.UpdateCurrent);

            NotificationCompat.BigTextStyle bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(contentText);
            bigTextStyle.SetBigContentTitle(title);
            bigTextStyle.BigText(contentText);

            // Tapping sends the ACTION_ACTIVATE broadcast rather than opening an activity, and
            // auto-cancel removes the notification after the tap.
            var builder = new NotificationCompat.Builder(context, "defaultGNChannel")
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Drawable.app_icon48)
                .SetContentText(contentText)
                .SetPriority(NotificationCompat.PriorityMax)
                .SetStyle(bigTextStyle)
                .SetContentIntent(pendingIntent);

            var notifManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            NotificationChannelHelper.CreateGnChannel(notifManager, context);
            notifManager.Notify(100, builder.Build());
        }

        /// <summary>
        /// Fills 32 bytes from the cryptographic generator; Base64 turns them into a 44-character
        /// string ending in one "=".
        /// </summary>
        private static string CreateNotificationToken()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Applies the favourite held in the field, which the most recent PostNotification or
        /// SetupDialog set.
        /// </summary>
        public void RunFavorite()
        {
            logger.Trace("RunFavorite : {0}", favorite.ProgramIndex);
            base.FavoriteRegionEnteredChangeProgram(favorite);
        }

        public override float GetDistanceBetween(Position locationA, Position locationB)
        {
            // Android's Location needs a provider name; an empty one is enough since only the
            // coordinates are used. DistanceTo returns metres.
            var droidLocationA = new Android.Locations.Location(string.Empty);
            droidLocationA.Latitude = locationA.Latitude;
            droidLocationA.Longitude = locationA.Longitude;

            var droidLocationB = new Android.Locations.Location(string.Empty);
            droidLocationB.Latitude = locationB.Latitude;
            droidLocationB.Longitude = locationB.Longitude;

            return droidLocationA.DistanceTo(droidLocationB);
        }

        /// <summary>
        /// Receives the two notification actions. Each instance keeps the manager that created it,
        /// so a matching activate broadcast can run that manager's favourite.
        /// </summary>
        internal class NotificationReceiver : BroadcastReceiver
        {
            private Context context;
            private DroidLocationManager droidLocationManager;

            public NotificationReceiver(Context _context, DroidLocationManager mDroidLocationManager)
            {
                this.context = _context;
                this.droidLocationManager = mDroidLocationManager;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                string action = intent.Action;
                // Uses the context passed to OnReceive, not the stored one. After the first
                // broadcast both static receivers are gone, so later broadcasts of either action
                // go unheard until PostNotification registers new ones.
                if (context != null && activateFavourite != null)
                {
                    context.UnregisterReceiver(activateFavourite);
                    activateFavourite = null;
                }

                if (context != null && dontActivateFavourite != null)
                {
                    context.UnregisterReceiver(dontActivateFavourite);
                    dontActivateFavourite = null;
                }

                logger.Trace("DroidLocation :  {0}", action);
                // No one likes the notification anymore, they do not need to see that anymore.
                NotificationManager notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
                notificationManager.Cancel(this.droidLocationManager.notificationId);
                notificationManager.Dispose();

                var token = intent.GetStringExtra(EXTRA_TOKEN);
                // Runs the favourite only for the activate action carrying the token last issued.
                // Clearing the token makes a repeated broadcast with the same token do nothing. A
                // dont-activate broadcast only tears down the receivers and the notification.
                if (ACTION_ACTIVATE.Equals(action) && notificationToken != null && notificationToken == token)
                {
                    notificationToken = null;
                    logger.Trace("BroadcastReceiver RunFavorite");
                    this.droidLocationManager.RunFavorite();
                }
            }
        }
    }
}

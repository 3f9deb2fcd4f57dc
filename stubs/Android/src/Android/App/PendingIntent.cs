// Stand-in for Mono.Android (not served): Android.App.PendingIntent, an intent handed to another to send later.
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// Sending it starts the activity or service, or sends the broadcast, it was made for.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly int _kind;

        private PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags, int kind)
        {
            _context = context;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
            _kind = kind;
        }

        public int RequestCode { get; }

        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// Flags are only stored and each call makes a new one; in Android, NoCreate can give null
        /// and UpdateCurrent reuses a matching pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, requestCode, intent, flags, 0);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, requestCode, intent, flags, 1);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, requestCode, intent, flags, 2);

        public void Send()
        {
            switch (_kind)
            {
                case 0:
                    _context.StartActivity(Intent);
                    break;
                case 1:
                    _context.SendBroadcast(Intent);
                    break;
                default:
                    _context.StartService(Intent);
                    break;
            }
        }
    }
}

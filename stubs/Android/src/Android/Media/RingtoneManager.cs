// Stand-in for Mono.Android (not served): Android.Media.RingtoneManager, the phone's ringtones.
using Android.Content;

namespace Android.Media
{
    public class RingtoneManager : Java.Lang.Object
    {
        /// <summary>
        /// The settings address of the default sound of the type.
        /// </summary>
        public static Net.Uri GetActualDefaultRingtoneUri(Context context, RingtoneType type) =>
            Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Ringtone ? "ringtone" : type == RingtoneType.Alarm ? "alarm_alert" : "notification_sound"));
    }
}

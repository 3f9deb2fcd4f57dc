// Stand-in for Mono.Android (not served): Android.Content.BroadcastReceiver, takes broadcast intents.
namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

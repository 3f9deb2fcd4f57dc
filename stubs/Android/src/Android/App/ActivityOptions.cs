// Stand-in for Mono.Android (not served): Android.App.ActivityOptions, how an activity is started.
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Offers only the custom-animation factory, unlike Mono.Android's class with its several Make
    /// factories.
    /// </summary>
    public class ActivityOptions : Java.Lang.Object
    {
        private readonly Bundle _bundle = new Bundle();

        private ActivityOptions()
        {
        }

        public static ActivityOptions MakeCustomAnimation(Context context, int enterResId, int exitResId)
        {
            var options = new ActivityOptions();
            options._bundle.PutInt("android:activity.animEnterRes", enterResId);
            options._bundle.PutInt("android:activity.animExitRes", exitResId);
            return options;
        }

        public Bundle ToBundle() => new Bundle(_bundle);
    }
}

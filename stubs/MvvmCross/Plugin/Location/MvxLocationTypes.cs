// Stand-in for MvvmCross Location plugin (not served): the types the app's IMvxLocationWatcher names.
namespace MvvmCross.Plugin.Location
{
    public class MvxLocationOptions
    {
    }

    public class MvxGeoLocation
    {
    }

    public class MvxLocationError
    {
    }
}

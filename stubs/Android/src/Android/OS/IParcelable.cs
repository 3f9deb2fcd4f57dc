// Stand-in for Mono.Android (not served): Android.OS.IParcelable, an object an intent can carry.
namespace Android.OS
{
    public interface IParcelable
    {
    }
}

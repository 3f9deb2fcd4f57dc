// Stand-in for Mono.Android (not served): the steps of a fragment's life, as the host's fragment managers keep them.
namespace Android.App
{
    internal enum FragmentState
    {
        Destroyed = 0,
        Created = 1,
        Started = 2,
        Resumed = 3,
    }
}

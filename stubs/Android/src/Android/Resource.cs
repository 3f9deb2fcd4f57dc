// Stand-in for Mono.Android (not served): Android.Resource, the ids of the platform's own resources.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
        }
    }
}

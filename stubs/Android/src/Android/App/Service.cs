// Stand-in for Mono.Android (not served): Android.App.Service, a component that runs without a screen.
namespace Android.App
{
    public abstract class Service : Content.Context
    {
    }
}

// Stand-in for Mono.Android (not served): Android.Content.Res.Configuration, the device configuration.
namespace Android.Content.Res
{
    /// <summary>
    /// A plain phone in day mode.
    /// </summary>
    public sealed class Configuration : Java.Lang.Object
    {
        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }
}

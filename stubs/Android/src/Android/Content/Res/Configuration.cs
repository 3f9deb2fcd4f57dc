// Stand-in for Mono.Android (not served): Android.Content.Res.Configuration, the device configuration.
namespace Android.Content.Res
{
    /// <summary>
    /// A phone held upright, at the default font scale.
    /// </summary>
    public sealed class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;

        public float FontScale { get; set; } = 1f;

        public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
    }
}

using System.Threading.Tasks;

namespace CyveZo.App.Tracking
{
    public interface INativeTracker : IEventTracker
    {
        void Initialize();
        Task<NativeTrackerEnabled> IsEnabledAsync();
        Task SetEnabledAsync(NativeTrackerEnabled enabled);
    }

    /// <summary>
    /// Unknown is the default value of this enum; Default is its other name.
    /// </summary>
    public enum NativeTrackerEnabled
    {
        Unknown,
        Disabled,
        Enabled,
        OfflineOnly,
        Default = Unknown,
    }
}

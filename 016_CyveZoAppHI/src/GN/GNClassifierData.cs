using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN {
    public class GNClassifierData : PlatformProperty {}
}

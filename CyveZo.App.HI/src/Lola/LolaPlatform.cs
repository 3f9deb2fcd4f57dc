/*
 * Declares six property types that add no behaviour of their own. Each uses PlatformProperty's
 * read, write and notification handling as is.
 */
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.Lola {
    public class LolaCertificate : PlatformProperty {}

    public class LolaDeviceID : PlatformProperty {}

    public class LolaInfo : PlatformProperty {}

    public class LolaOperation : PlatformProperty {}

    public class LolaProtocolInfo : PlatformProperty {}

    public class LolaRPTCommand : PlatformProperty {}
}

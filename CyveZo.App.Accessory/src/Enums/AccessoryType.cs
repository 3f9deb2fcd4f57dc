/*
 * Advertised accessory kinds; Unknown is 0 and None is -1.
 */
namespace CyveZo.App.Accessory.Enums
{
    public enum AccessoryType
    {
        Unknown = 0,
        TvStreamer3 = 2,
        MultiMic = 1,
        None = -1
    }
}

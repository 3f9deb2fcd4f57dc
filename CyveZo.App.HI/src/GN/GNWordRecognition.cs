
/*
 * Declares a ByteArrayProperty subtype with no members of its own.
 */
namespace BLE.HI.GN
{
    public class GNWordRecognition : ByteArrayProperty
    {
    }
}

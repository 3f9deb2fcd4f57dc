using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    /// <summary>
    /// Adds no members and relies entirely on ByteArrayProperty behaviour.
    /// </summary>
    public class GNWordRecognition : ByteArrayProperty
    {
    }
}

namespace CyveZo.App.Accessory.Scanning
{
    /// <summary>
    /// A demo accessory that the pairing flow finds instead of a real one.
    /// </summary>
    public class DemoBleDevice
    {
    }
}

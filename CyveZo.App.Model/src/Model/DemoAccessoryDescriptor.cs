namespace Model
{
    /// <summary>
    /// An accessory entry of the demo mode configuration; the program reads none of its fields.
    /// </summary>
    public class DemoAccessoryDescriptor
    {
    }
}

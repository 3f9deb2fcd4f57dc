namespace Gandalf.Accessory.Settings.Page.Base
{
    /// <summary>
    /// Tells the settings flow's listeners about an accessory that was found.
    /// </summary>
    public class AccessoryEventArgs : System.EventArgs
    {
    }
}

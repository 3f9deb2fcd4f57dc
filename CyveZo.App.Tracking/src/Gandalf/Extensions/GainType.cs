namespace CyveZo.App.Tracking.Gandalf.Extensions
{
    /// <summary>
    /// The gain a slider changes. Callers name the type only; no member is used yet.
    /// </summary>
    public enum GainType
    {
    }
}

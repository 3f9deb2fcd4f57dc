namespace Gandalf.Wearables
{
    /// <summary>
    /// The watch manager as the model mapper and observer see it.
    /// </summary>
    public interface IDeviceManager
    {
        ConnectionManager ConnectionManager { get; }
        ModelObserver ModelObserver { get; }
    }
}

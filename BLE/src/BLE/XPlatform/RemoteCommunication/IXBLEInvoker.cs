namespace BLE.XPlatform.RemoteCommunication
{
    /// <summary>
    /// Runs Bluetooth work where the platform wants it (its main thread, …) and hands back the
    /// result.
    /// </summary>
    public interface IXBLEInvoker
    {
        T Invoke<T>(IXBLAction<T> action);
    }
}

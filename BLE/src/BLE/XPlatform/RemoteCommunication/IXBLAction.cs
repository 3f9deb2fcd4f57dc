namespace BLE.XPlatform.RemoteCommunication
{
    /// <summary>
    /// Work an <see cref="IXBLEInvoker"/> runs, with its result.
    /// </summary>
    public delegate T IXBLAction<T>();
}

namespace CyveZo.XPlatform.RemoteCommunication.Contracts.Ble
{
    /// <summary>
    /// Passive scans only listen to advertisements; active ones also ask for scan responses.
    /// </summary>
    public enum ScanType
    {
        Passive,
        Active,
    }
}

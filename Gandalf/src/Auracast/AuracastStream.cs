/*
 * Data holders for one Auracast stream as presented to the app, with a per-ear channel whose
 * RequestData carries the request bytes assembled by AuracastManager.
 */
namespace Gandalf.Auracast;

public class AuracastStream
{
    public string? Name { get; set; }
    public bool IsSupported { get; set; }
    public bool IsEncrypted { get; set; }
    public string? ProgramInfo { get; set; }
    public string? Language { get; set; }
    public string? SamplingsFrequency { get; set; }
    public int Rssi { get; set; }
    public byte[]? BluetoothAddress { get; set; }
    public AuracastStreamChannel? Left { get; set; }
    public AuracastStreamChannel? Right { get; set; }
}

public class AuracastStreamChannel
{
    public byte[]? RequestData { get; set; }
}

/*
 * Defines the byte values for Auracast commands and notifications, the codes reported for scanning
 * and streaming, and the type tags used in length-type-value records. It also defines the manager
 * contract, whose methods start and stop scanning and streaming and whose events report status
 * changes and found streams.
 */
using System;
using System.Threading.Tasks;
using DRANOZA.Fitting.HIApp.Helper;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model.Auracast;
using Constants = CyveZo.App.BLE.XPlatform.RemoteCommunication.Constants;

namespace Gandalf.Auracast;

/// <summary>
/// Byte-backed so a member can be cast directly to or from a message's opcode byte.
/// </summary>
public enum AuracastOpcode : byte
{
    StartStream = 0x02,
    StopStream = 0x05,
    StartScan = 0x06,
    StopScan = 0X07,
    SupportedFeatures = 0x09,
    StreamingInfo = 0x0A,
    FoundSource = 0x10,
    ScanningStatus = 0x11,
    StreamingStatus = 0x12,
}

public enum AuracastScanAbility
{
    Undefined = 0,
    ScanPossible = 1,
    IsStreaming = 2,
    InPhoneCall = 3,
    LowBattery = 4,
}

public enum StreamStatusCodes : byte
{
    NotStreaming = 1,
    SyncLost = 2,
    SyncFailed = 3,
    BadBroadcastCode = 4,
    SuspendedByHigherPriority = 5
}

public enum ScanningStatusCodes : byte
{
    ScanningStoppedByApp = 0,
    ScanningStoppedByHi = 1,
    ScanningInterruptedByPhoneCall = 2,
    ScanningStoppedByTimeout = 3,
    MaxBroadcastersDetected = 4,
    ScanningNotStartedStreaming = 5,
    ScanningNotStartedPhoneStreaming = 6,
    ScanningNotStartedBatteryLow = 7
}

public enum AuracastGnType : byte {
    Undefined = 0x00,
    Ble = 0xE1,
    Name = 0xE2,
    Ids = 0xE3,
    Bis = 0xE4,
    Code = 0xE5,
    Language = 0xE6
}

public enum MetadataType : byte
{
    Undefined = 0x00,
    ProgramInfo = 0x03,
    Language = 0x04,
}

public enum CodecConfigurationType : byte
{
    Undefined = 0x00,
    SamplingsFrequency = 0x01,
    FrameDuration = 0x02,
    AudioChannelAllocation = 0x03
}

/// <summary>
/// Shares the Name and Code tag values with AuracastGnType, while Metadata uses the same value as
/// Language does there.
/// </summary>
public enum StreamInformationAuracastGnType : byte
{
    Undefined = 0x00,
    Name = 0xE2,
    Code = 0xE5,
    Metadata = 0xE6
}

public interface IAuracastManager
{
    Task<bool> StartScanning();

    Task<bool> StopScanning();

    /// <summary>
    /// Takes separate request payloads for the left and right side.
    /// </summary>
    Task<bool> StartStreaming(byte[] leftRequestData, byte[] rightRequestData);

    Task<bool> StopStreaming();

    Task<AuracastStream> GetActiveStreaming();

    event EventHandler<AuracastScanStatusEventArgs> OnScanStatusChanged;

    event EventHandler<AuracastStreamStatusEventArgs> OnStreamStatusChanged;

    event EventHandler<AuracastStream> OnAuracastStreamFound;
}

/*
 * Connects the app's Auracast feature to the hearing instruments through a byte-array
 * AuracastOperation property on each instrument. A request is written to that property on one
 * side, and the instruments answer by changing it. Each change is filtered, split into an opcode
 * byte and a payload, and passed to a parser. The parsers either update shared state (supported
 * codec features, the active stream per side) or build stream descriptions from found-source LTV
 * data. A request that waits for a reply records the expected opcode and blocks for up to five
 * seconds on an AutoResetEvent, which the notification handler sets when that opcode arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Common.Extensions;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using Gandalf.Extensions;
using Gandalf.Extensions.PropertyChangedSubscription;

namespace Gandalf.Auracast;

public class AuracastManager : IAuracastManager, IDisposable
{
    private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<AuracastManager>();
    private const int BluetoothAddressLength = 6;
    private readonly IHearingModel _hearingModel;

    private IDisposable? _subscriptionLeftHi;
    private IDisposable? _subscriptionRightHi;

    /// <summary>
    /// Side that requests are sent to. It is set from the connected instrument at construction and
    /// moved by ChangeSide.
    /// </summary>
    private HearingInstrumentSide _currentSide;
    /// <summary>
    /// Opcode of the reply the last request waits for. It stays 0 until the first request, and
    /// HandleReceivedNotification compares each incoming opcode against it.
    /// </summary>
    private byte _expectedNotificationOpcode;
    /// <summary>
    /// Codec and capability masks filled by ParseSupportedFeatures and read by IsHiSupportedStream.
    /// The BitArrays stay null until a SupportedFeatures reply is parsed, and until then every
    /// found stream counts as unsupported.
    /// </summary>
    private byte _supportedCodec;
    private BitArray _supportedSamplingFrequencies;
    private BitArray _supportedFrameDuration;
    /// <summary>
    /// Last parsed streaming information for each side, kept separately so
    /// MergeActiveAuracastStreams can combine them.
    /// </summary>
    private AuracastStream? _activeLeftAuracastStream = null;
    private AuracastStream? _activeRightAuracastStream = null;
    private static TimeSpan NotificationEventTimeout => TimeSpan.FromSeconds(5);

    private IReadOnlyList<IHearingInstrument> PairedHearingInstruments =>
        _hearingModel.CurrentHearingSystem.GetPairedHearingInstruments();

    /// <summary>
    /// Starts unsignaled, so a wait blocks until a matching notification arrives. Each Set releases
    /// one WaitOne and then rearms. A Set with no thread waiting leaves the event signaled, and the
    /// next wait then returns at once.
    /// </summary>
    private readonly AutoResetEvent _notificationEvent = new AutoResetEvent(false);
    /// <summary>
    /// Last request written to an instrument. GuardAuracastOperationChanged drops any property
    /// value equal to it, so the request's own bytes are not handled as a reply.
    /// </summary>
    private byte[] _currentAuracastOperation = Array.Empty<byte>();

    public event EventHandler<AuracastScanStatusEventArgs> OnScanStatusChanged;
    public event EventHandler<AuracastStreamStatusEventArgs> OnStreamStatusChanged;
    public event EventHandler<AuracastStream> OnAuracastStreamFound;

    public AuracastManager(IHearingModel hearingModel)
    {
        _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
        // Without Auracast support on both instruments no subscription is made, and the manager
        // neither sends nor receives anything.
        if (!_hearingModel.CurrentHearingSystem.IsFeatureSupportedByBothInstruments(SupportedFeatures.Auracast))
            return;

        AttachEventHandlers();

        // The features query is started without awaiting, so the constructor does not block for up
        // to the five-second timeout. Its result is discarded, and the masks are filled later by
        // the reply's parser.
        if (hearingModel.CurrentHearingSystem.AnyConnectedHearingInstruments())
        {
            _currentSide = hearingModel.CurrentHearingSystem.GetConnectedHearingInstrument().Side;
            GetSupportedAuracastFeatures().FireAndForgetSafeAsync();
        }
    }

    private void AttachEventHandlers()
    {
        // The lambdas ignore the event arguments and pass a fixed side, which lets the shared
        // handler know which instrument answered. The casts throw InvalidCastException if an
        // instrument does not implement INotifyPropertyChanged. The returned subscriptions are
        // kept so that Dispose can remove them.
        const string propertyChangedEventName = "AuracastOperation";

        _subscriptionLeftHi = ((INotifyPropertyChanged)_hearingModel.CurrentHearingSystem.Left).SubscribePropertyChanged(
            propertyChangedEventName, _ => AuracastOperationChanged(HearingInstrumentSide.Left));

        _subscriptionRightHi = ((INotifyPropertyChanged)_hearingModel.CurrentHearingSystem.Right).SubscribePropertyChanged(
            propertyChangedEventName, _ => AuracastOperationChanged(HearingInstrumentSide.Right));
    }

    private void AuracastOperationChanged(HearingInstrumentSide side)
    {
        if (GuardAuracastOperationChanged(side) == false)
            return;

        // The value is read from the instrument again rather than taken from the event.
        var auracastOperation = _hearingModel.CurrentHearingSystem.InstrumentForSide(side).AuracastOperation;

        Logger.Trace("Auracast operation changed {0}: {1}", side, auracastOperation.ToValueString());
        HandleReceivedNotification(side, auracastOperation);
    }

    /// <summary>
    /// Protects against stale notifications
    /// </summary>
    private bool GuardAuracastOperationChanged(HearingInstrumentSide side)
    {
        // Accepts a value only when it is non-empty, differs from the last request and has at
        // least an opcode plus one payload byte. For example, [0x01] is rejected as too short,
        // while [0x01, 0x00] passes.
        var auracastOperation = _hearingModel.CurrentHearingSystem.InstrumentForSide(side).AuracastOperation;

        if (auracastOperation == null || auracastOperation == Array.Empty<byte>())
            return false;

        if (auracastOperation.SequenceEqual(_currentAuracastOperation))
            return false;

        if (auracastOperation.Length < 2)
        {
            Logger.Error("Auracast operation notification is too short");
            return false;
        }

        return true;
    }

    private void HandleReceivedNotification(HearingInstrumentSide side, byte[] auracastOperation)
    {
        // The first byte is the opcode, and the rest is copied out as the payload. For a two-byte
        // notification the payload is one byte.
        AuracastOpcode opcode = (AuracastOpcode)auracastOperation[0];
        ReadOnlySpan<byte> payloadSpan = auracastOperation.AsSpan(1, auracastOperation.Length - 1);
        var payload = payloadSpan.ToArray();

        switch (opcode)
        {
            case AuracastOpcode.SupportedFeatures:
                ParseSupportedFeatures(payload);
                break;

            case AuracastOpcode.StreamingInfo:
                ParseStreamingInformation(side, payload);
                break;

            case AuracastOpcode.FoundSource:
                ParseFoundAuracastSource(payload);
                break;

            case AuracastOpcode.ScanningStatus:
                ParseScanningStatus(payload);
                break;

            case AuracastOpcode.StreamingStatus:
                ParseStreamingStatus(payload);
                break;

            default:
                Logger.Error("Unknown notification from Auracast operation {0}", opcode.ToValueString());
                break;
        }

        // Checked after the parser has run, so state such as the supported-feature masks is
        // already updated when WaitForResponse wakes. An opcode without a parser case still
        // releases the waiter if it matches.
        if ((byte)opcode == _expectedNotificationOpcode)
        {
            Logger.Trace("Received expected notification for Auracast operation {0}", opcode.ToValueString());
            _notificationEvent.Set();
        }
    }

    private void ParseScanningStatus(byte[] payload)
    {
        // Only the first payload byte, a reason code, is read, and it is only logged.
        if (payload.Length < 1)
        {
            Logger.Trace(
                "Auracast scanning status, but notification didn't have sufficient payload. Payload: {0}", payload.ToValueString());
            return;
        }

        ScanningStatusCodes reasonCode = (ScanningStatusCodes)payload[0];
        Logger.Trace("Auracast scanning status with reason code: {0}", reasonCode.ToValueString());
    }

    private void ParseStreamingStatus(byte[] payload)
    {
        // Like the scanning status, the reason code is only logged, and no event or state changes.
        if (payload.Length < 1)
        {
            Logger.Trace(
                "Auracast streaming status, but notification didn't have sufficient payload. Payload: {0}", payload.ToValueString());
            return;
        }

        StreamStatusCodes reasonCode = (StreamStatusCodes)payload[0];
        Logger.Trace("Auracast streaming status with reason code: {0}", reasonCode.ToValueString());
    }

    private void ParseStreamingInformation(HearingInstrumentSide side, byte[] payload)
    {
        // The first 12 bytes are fixed BLE data (address 6, BIS index 1, RSSI 3, sync counter 1,
        // connection handle 1). The remaining bytes are LTV entries keyed 0xE2 program info, 0xE6
        // metadata and 0xE5 code.
        if (payload.Length < 12)
        {
            Logger.Error("Streaming information notification is too short");
            return;
        }

        Logger.Trace(
            "Start parsing Streaming Information, Side: {0}, BisIndex {1}, Payload: {2}", side.ToValueString(), payload[11].ToValueString(), payload.ToValueString());

        // An all-zero payload is ignored and leaves the stored stream for that side as it was.
        if (payload.ContainsOnlyZeros())
            return;

        var bleData = payload.AsSpan(0, 12).ToArray();

        var ltvsSpan = payload.AsSpan(12, payload.Length - 12);
        var parsedStreamingInformation = GetParsedStreamingInformationValues(Parsers.ParseLtv(ltvsSpan.ToArray(), 1));

        var programInfoBytes = parsedStreamingInformation.ProgramInfo;
        var metadataLtv = parsedStreamingInformation.MetadataLtv;
        var codeLtv = parsedStreamingInformation.CodeLtv;

        if (programInfoBytes == null && metadataLtv == null && codeLtv == null)
            return;

        var auracastStream = CreateAuracastStreamFromStreamingInformation(side, bleData, parsedStreamingInformation);

        // Each side overwrites only its own slot. A binaural stream therefore needs a notification
        // from each instrument to fill both slots.
        if (side == HearingInstrumentSide.Left)
        {
            _activeLeftAuracastStream = auracastStream;
        }
        else
        {
            _activeRightAuracastStream = auracastStream;
        }

        Logger.Trace("Finished parsing Streaming Information");
    }

    private void ParseSupportedFeatures(byte[] supportedFeatures)
    {
        if (supportedFeatures.Length < 4)
        {
            Logger.Error($"Supported features notification is too short");
            return;
        }

        // Layout: byte 0 is the codec id, bytes 1–2 a sampling-frequency bitmask and byte 3 a
        // frame-duration bitmask. Extra bytes are ignored. BitArray numbers bits from the least
        // significant bit of the first byte. For example, [0x06, 0x14, 0x00, 0x02] gives codec 6,
        // frequency bits 2 and 4 set, and frame-duration bit 1 set.
        _supportedCodec = supportedFeatures[0];

        var supportedSamplingFrequencies = supportedFeatures.AsSpan(1, 2).ToArray();
        _supportedSamplingFrequencies = new BitArray(supportedSamplingFrequencies);

        var supportedFrameDuration = supportedFeatures[3];
        _supportedFrameDuration = new BitArray([supportedFrameDuration]);
    }

    private void ParseFoundAuracastSource(byte[] foundSource)
    {
        Logger.Trace("Start parsing a found Auracast source");

        if (foundSource.Length < 2)
        {
            Logger.Error($"Found source notification is too short");
            return;
        }

        // The length that Parsers.GetLtvLength reads from the first two bytes must equal the whole
        // notification length. Otherwise the source is dropped.
        int length = Parsers.GetLtvLength(foundSource, 0, 2);
        if (length != foundSource.Length)
        {
            Logger.Error($"Found source LTV length is invalid");
            return;
        }

        var remainingSpan = foundSource.AsSpan(2, foundSource.Length - 2);
        // The rest holds LTV entries keyed 0xE1 (address and BLE data), 0xE3 (flags/ids), 0xE2
        // (broadcast name) and 0xE4 (subgroup info).
        var parsedFoundSource = GetParsedFoundSourceValues(Parsers.ParseLtv(remainingSpan.ToArray(), 2));

        var advAddress = parsedFoundSource.AdvAddress;
        var udAdvFlags = parsedFoundSource.UdAdvFlags;
        var broadcastName = parsedFoundSource.BroadcastName;
        var udSubgroupInfo = parsedFoundSource.UdSubgroupInfo;

        if (advAddress == null && udAdvFlags == null && broadcastName == null && udSubgroupInfo == null)
            return;

        // Builds one stream description per subgroup found in the subgroup info.
        var auracastStreams = CreateAuracastStreamsFromFoundSource(parsedFoundSource);
        auracastStreams.ForEach((AuracastStream auracastStream) =>
        {
        });

        Logger.Trace("Finished parsing a found Auracast source");
    }

    private AuracastStream CreateAuracastStreamFromStreamingInformation(HearingInstrumentSide side, byte[] bleData,
        (byte[]? ProgramInfo, byte[]? MetadataLtv, byte[]? CodeLtv) parsedStreamingInformationValues)
    {
        // Only the address is used from the decoded BLE data. The full 12-byte block becomes the
        // channel request data.
        var bleDataValues = ParseStreamingInformationBleData(bleData);

        var bluetoothAddress = bleDataValues.BluetoothAddress;

        // Metadata LTV types 3 and 4 supply program info and language. A missing type decodes to
        // an empty string through GetParsedLtvValue.
        var metadata = Parsers.ParseLtv(parsedStreamingInformationValues.MetadataLtv, 1);

        (AuracastStreamChannel? left, AuracastStreamChannel? right) = CreateAuracastStreamChannels(side, bleData);

        var auracastStream = new AuracastStream()
        {
            Name = parsedStreamingInformationValues.ProgramInfo != Array.Empty<byte>()
                ? Encoding.UTF8.GetString(parsedStreamingInformationValues.ProgramInfo!)
                : "Auracast",
            IsSupported = true,
            IsEncrypted = parsedStreamingInformationValues.CodeLtv!.Length != 0,
            ProgramInfo = Encoding.UTF8.GetString(GetParsedLtvValue(metadata, 3)),
            Language = Encoding.UTF8.GetString(GetParsedLtvValue(metadata, 4)),
            SamplingsFrequency = "",
            Rssi = 0,
            BluetoothAddress = bluetoothAddress!,
            Left = left,
            Right = right
        };

        return auracastStream;
    }

    private List<AuracastStream> CreateAuracastStreamsFromFoundSource(
        (byte[]? AdvAddress, byte[]? UdAdvFlags, byte[]? BroadcastName, byte[]? UdSubgroupInfo)
            parsedFoundSourceValues)
    {
        // BroadcastName
        var name = Encoding.UTF8.GetString(parsedFoundSourceValues.BroadcastName!);

        var bisSubgroups = ParseSubgroups(parsedFoundSourceValues);

        List<AuracastStream> createdAuracastStreams = new List<AuracastStream>();

        foreach (BisSubgroup bisSubgroup in bisSubgroups)
        {
            (AuracastStreamChannel? left, AuracastStreamChannel? right) =
                CreateAuracastStreamChannels(bisSubgroup);

            var auracastStream = new AuracastStream()
            {
                Name = name,
                IsSupported = bisSubgroup.IsSupported,
                IsEncrypted = bisSubgroup.IsEncrypted,
                ProgramInfo = Encoding.UTF8.GetString(bisSubgroup.ProgramInfo!),
                Language = Encoding.UTF8.GetString(bisSubgroup.Language!),
                SamplingsFrequency = bisSubgroup.SamplingFrequency switch
                {
                    0x03 => "16 kHz",
                    0x05 => "24 kHz",
                    _ => ""
                },
                Rssi = bisSubgroup.Rssi,
                BluetoothAddress = bisSubgroup.BluetoothAddress!,
                Left = left,
                Right = right
            };

            createdAuracastStreams.Add(auracastStream);
        }

        return createdAuracastStreams;
    }

    /// <summary>
    /// Puts the request data only on the side that reported the stream. The other channel is null,
    /// and MergeActiveAuracastStreams later fills both from whichever side exists.
    /// </summary>
    private static (AuracastStreamChannel? left, AuracastStreamChannel? right) CreateAuracastStreamChannels(
        HearingInstrumentSide side, byte[] requestData)
    {
        AuracastStreamChannel? left, right;
        if (side == HearingInstrumentSide.Left)
        {
            left = new AuracastStreamChannel()
            {
                RequestData = requestData,
            };
            right = null;
        }
        else
        {
            left = null;
            right = new AuracastStreamChannel()
            {
                RequestData = requestData,
            };
        }

        return (left, right);
    }

    /// <summary>
    /// The first BIS whose channel maps to a side wins that side, and later BISes for the same side
    /// are ignored. If only one side was found, its request data is copied to the other. For
    /// example, channels [1] and [2] fill left and right separately. Two BISes on channel [1] fill
    /// left, the second is dropped, and right copies left. With no BISes both channels stay empty.
    /// </summary>
    private (AuracastStreamChannel? left, AuracastStreamChannel? right) CreateAuracastStreamChannels(
        BisSubgroup parsedSubgroup)
    {
        AuracastStreamChannel? left = new AuracastStreamChannel();
        AuracastStreamChannel? right = new AuracastStreamChannel();

        foreach (Bis bis in parsedSubgroup.Bises!)
        {
            if (left.RequestData == null && GetSide(bis.Channel!) == HearingInstrumentSide.Left)
            {
                left.RequestData = bis.RequestLtv;
            }
            else if (right.RequestData == null && GetSide(bis.Channel!) == HearingInstrumentSide.Right)
            {
                right.RequestData = bis.RequestLtv;
            }
        }

        if (left.RequestData == null && right.RequestData != null)
        {
            left.RequestData = right.RequestData;
        }
        else if (right.RequestData == null && left.RequestData != null)
        {
            right.RequestData = left.RequestData;
        }

        return (left, right);
    }

    private HearingInstrumentSide GetSide(byte[] bisChannel)
    {
        // An empty or missing channel value counts as left, and so does any value other than 1 or
        // 2.
        if (bisChannel == null || bisChannel == Array.Empty<byte>())
        {
            return HearingInstrumentSide.Left;
        }

        byte value = bisChannel[0];
        HearingInstrumentSide result = value switch
        {
            1 => HearingInstrumentSide.Left,
            2 => HearingInstrumentSide.Right,
            _ => HearingInstrumentSide.Left
        };

        return result;
    }

    private bool IsHiSupportedStream(byte[] codecId, IDictionary<byte, byte[]> codecConfigurationLtv)
    {
        // The codec id byte must equal the supported codec. Sampling-frequency value n is checked
        // against mask bit n−1, and frame-duration value d against bit d. With the example masks
        // from ParseSupportedFeatures, codec 6, frequency 3 and frame duration 1 give true, while
        // frequency 4 gives false because bit 3 is clear.
        var categoryId = codecId[0];
        var samplingFrequencyValue = GetParsedLtvValue(codecConfigurationLtv, 1);
        var frameDurationValue = GetParsedLtvValue(codecConfigurationLtv, 2);

        // Missing codec values, or no SupportedFeatures reply yet, mean unsupported.
        if (samplingFrequencyValue.Length < 1 || frameDurationValue.Length < 1 ||
            _supportedSamplingFrequencies == null || _supportedFrameDuration == null)
            return false;

        byte samplingFrequency = samplingFrequencyValue[0];
        byte frameDuration = frameDurationValue[0];

        // Range checks keep the BitArray indexers in bounds: frequency must be 1 to 16 for a
        // two-byte mask, and frame duration 0 to 7.
        if (samplingFrequency < 1 || samplingFrequency > _supportedSamplingFrequencies.Length ||
            frameDuration >= _supportedFrameDuration.Length)
            return false;

        var supportCodec = _supportedCodec == categoryId;
        var supportSamplingFrequency = _supportedSamplingFrequencies[samplingFrequency - 1];
        var supportFrameDuration = _supportedFrameDuration[frameDuration];

        return supportCodec && supportSamplingFrequency && supportFrameDuration;
    }

    private static byte[] CreateRequestLtv(byte[] bleData, byte bisIndex, byte[] codeLtv)
    {
        // Layout: BLE data, then the one-byte BIS index, then the code LTV. For example, 10 BLE
        // bytes and a 2-byte code give 13 bytes with the index at offset 10.
        byte[] requestLtv = new byte[bleData.Length + 1 + codeLtv.Length];
        Buffer.BlockCopy(bleData, 0, requestLtv, 0, bleData.Length);
        requestLtv[bleData.Length] = bisIndex;
        Buffer.BlockCopy(codeLtv, 0, requestLtv, bleData.Length + 1, codeLtv.Length);

        return requestLtv;
    }

    private static (byte[] BluetoothAddress, byte BisIndex, byte[] Rssi, byte SyncLocalTimeCounter, byte
        ConnectionHandle) ParseStreamingInformationBleData(byte[] bleData)
    {
        // Fixed offsets need at least 12 bytes. ParseStreamingInformation checks this before
        // calling.
        var bluetoothAddress = bleData.AsSpan(0, 6).ToArray();
        var bisIndex = bleData[6];
        var rssi = bleData.AsSpan(7, 3).ToArray();
        var syncLocalTimeCounter = bleData[10];
        var connectionHandle = bleData[11];

        return (bluetoothAddress, bisIndex, rssi, syncLocalTimeCounter, connectionHandle);
    }

    private static (byte[] BleData, bool IsAuracastsPublishingEnabled, int Rssi, byte[] BluetoothAddress) ParseFoundSourceBleData(
        byte[] bleValue, byte[] idsValue)
    {
        // Needs at least 8 bytes, which ParseSubgroups checks. BitArray index 0 is the least
        // significant bit of the flag byte.
        var bluetoothAddress = bleValue.AsSpan(0, 6).ToArray();
        var flags = new BitArray([bleValue[6]]);
        var connectionHandle = Convert.ToByte(flags[0]);
        var _ = flags[1];
        var isAuracastsPublishingEnabled = flags[2];
        var muteState = flags[3];
        var genderMatch = flags[4];
        var category = new[]
        {
            Convert.ToByte(flags[5]), Convert.ToByte(flags[6]), Convert.ToByte(flags[7])
        };

        // The RSSI byte is reinterpreted as signed, so 0xC4 becomes −60.
        sbyte rssi = unchecked((sbyte)bleValue[7]);

        // Request prefix: the 6 address bytes, then flag bit 0 as a 0/1 byte, then the id bytes.
        // For example, 4 id bytes give an 11-byte prefix.
        var combinedValues = new byte[7 + idsValue.Length];
        Buffer.BlockCopy(bluetoothAddress, 0, combinedValues, 0, 6);
        combinedValues[6] = connectionHandle;
        Buffer.BlockCopy(idsValue, 0, combinedValues, 7, idsValue.Length);

        return (combinedValues, isAuracastsPublishingEnabled, rssi, bluetoothAddress);
    }

    /// <summary>
    /// Uses type 0xE5, the same key GetParsedStreamingInformationValues reads as the code entry.
    /// </summary>
    private static byte[] CreateCodeLtv(byte[]? code) => LtvExtensions.AddLtv(Array.Empty<byte>(), 0xE5, code);

    private static (byte[]? ProgramInfo, byte[]? MetadataLtv, byte[]? CodeLtv)
        GetParsedStreamingInformationValues(IDictionary<byte, byte[]> parsedStreamingInformation)
    {
        // A missing key yields an empty array rather than null.
        var programInfoBytes = parsedStreamingInformation.TryGetValue(0xE2, out byte[]? programInfoValue)
            ? programInfoValue
            : Array.Empty<byte>();

        var metadataLtv = parsedStreamingInformation.TryGetValue(0xE6, out byte[]? metadataValue)
            ? metadataValue
            : Array.Empty<byte>();

        var codeLtv = parsedStreamingInformation.TryGetValue(0xE5, out byte[]? codeValue)
            ? codeValue
            : Array.Empty<byte>();

        return (programInfoBytes, metadataLtv, codeLtv);
    }

    private static (byte[]? AdvAddress, byte[]? UdAdvFlags, byte[]? BroadcastName, byte[]? UdSubgroupInfo)
        GetParsedFoundSourceValues(IDictionary<byte, byte[]> parsedFoundSource)
    {
        // As with streaming information, each missing key yields an empty array rather than null.
        var advAddress = parsedFoundSource.TryGetValue(0xE1, out byte[]? advAddressValue)
            ? advAddressValue
            : Array.Empty<byte>();

        var udAdvFlags = parsedFoundSource.TryGetValue(0xE3, out byte[]? udAdvFlagsValue)
            ? udAdvFlagsValue
            : Array.Empty<byte>();

        var broadcastName = parsedFoundSource.TryGetValue(0xE2, out byte[]? broadcastNameValue)
            ? broadcastNameValue
            : Array.Empty<byte>();

        var udSubgroupInfo = parsedFoundSource.TryGetValue(0xE4, out byte[]? udSubgroupInfoValue)
            ? udSubgroupInfoValue
            : Array.Empty<byte>();

        return (advAddress, udAdvFlags, broadcastName, udSubgroupInfo);
    }

    private List<BisSubgroup> ParseSubgroups(
        (byte[]? AdvAddress, byte[]? UdAdvFlags, byte[]? BroadcastName, byte[]? UdSubgroupInfo)
            parsedFoundSourceValues)
    {
        // Layout: one count byte. Each subgroup then has numBis (1), codec core config (5),
        // codec-config length (1) plus its LTVs, and metadata length (1) plus its LTVs. Each BIS
        // has an index (1), a length (1) and channel LTVs. On any shortfall the method logs and
        // returns the subgroups parsed so far.
        var parsedSubgroups = new List<BisSubgroup>();

        if (parsedFoundSourceValues.AdvAddress == null || parsedFoundSourceValues.AdvAddress.Length < 8 ||
            parsedFoundSourceValues.UdAdvFlags == null ||
            parsedFoundSourceValues.UdSubgroupInfo == null || parsedFoundSourceValues.UdSubgroupInfo.Length < 1)
        {
            Logger.Error("Found source notification is incomplete");
            return parsedSubgroups;
        }

        var parsedFoundSourceBleData = ParseFoundSourceBleData(parsedFoundSourceValues.AdvAddress!,
            parsedFoundSourceValues.UdAdvFlags!);
        var isAuracastsPublishingEnabled = parsedFoundSourceBleData.IsAuracastsPublishingEnabled;

        // The same code LTV is appended to every BIS request built below.
        byte[] code = CreateCodeLtv(null);

        int bytesRead = 0;

        // Local helper that checks the next count bytes fit inside the subgroup info buffer and
        // logs an error when they do not.
        bool HasRemaining(int count)
        {
            if (bytesRead + count <= parsedFoundSourceValues.UdSubgroupInfo!.Length)
                return true;

            Logger.Error("Found source subgroup info is too short");
            return false;
        }

        // The inner loop keeps reading subgroups until the buffer ends. So every subgroup present
        // is parsed in the first outer pass, and a count of zero parses none.
        int numSubgroups = parsedFoundSourceValues.UdSubgroupInfo![bytesRead++];
        for (int subgroupIndex = 0; subgroupIndex < numSubgroups; subgroupIndex++)
        {
            while (bytesRead < parsedFoundSourceValues.UdSubgroupInfo.Length)
            {
                // Seven bytes cover numBis, the 5-byte core config and the codec-config length
                // byte.
                if (!HasRemaining(7))
                    return parsedSubgroups;

                var numBis = parsedFoundSourceValues.UdSubgroupInfo[bytesRead++];

                var coreConfig = parsedFoundSourceValues.UdSubgroupInfo.AsSpan(bytesRead, 5).ToArray();

                bytesRead += 5;

                var cviTmpLen = parsedFoundSourceValues.UdSubgroupInfo[bytesRead++];

                // The extra byte is the metadata length read right after the codec config.
                if (!HasRemaining(cviTmpLen + 1))
                    return parsedSubgroups;

                var codecConfigurationLtv =
                    Parsers.ParseLtv(parsedFoundSourceValues.UdSubgroupInfo.AsSpan(bytesRead, cviTmpLen).ToArray(), 1);

                bytesRead += cviTmpLen;

                bool isSupported = IsHiSupportedStream(coreConfig, codecConfigurationLtv);

                var mtvTmpLen = parsedFoundSourceValues.UdSubgroupInfo[bytesRead++];

                if (!HasRemaining(mtvTmpLen))
                    return parsedSubgroups;

                var metadataLtv =
                    Parsers.ParseLtv(parsedFoundSourceValues.UdSubgroupInfo.AsSpan(bytesRead, mtvTmpLen).ToArray(), 1);

                bytesRead += mtvTmpLen;

                List<Bis> bleDataLtvPairs = new List<Bis>();

                for (int i = 0; i < numBis; i++)
                {
                    // Two bytes cover the BIS index and its channel length. A subgroup with one
                    // BIS and empty codec, metadata and channel entries takes 10 bytes after the
                    // count byte.
                    if (!HasRemaining(2))
                        return parsedSubgroups;

                    var bisIndex = parsedFoundSourceValues.UdSubgroupInfo[bytesRead++];

                    var tmpLen = parsedFoundSourceValues.UdSubgroupInfo[bytesRead++];

                    if (!HasRemaining(tmpLen))
                        return parsedSubgroups;

                    var channelLtv =
                        Parsers.ParseLtv(parsedFoundSourceValues.UdSubgroupInfo.AsSpan(bytesRead, tmpLen).ToArray(), 1);
                    bytesRead += tmpLen;

                    Bis bleDataLtvPair = new Bis()
                    {
                        Channel = GetParsedLtvValue(channelLtv, 0x03),
                        RequestLtv = CreateRequestLtv(parsedFoundSourceBleData.BleData, bisIndex, code)
                    };
                    bleDataLtvPairs.Add(bleDataLtvPair);
                }

                // Flag bit 2 marks the subgroup as encrypted and also forces it unsupported, so
                // only unflagged subgroups that pass the codec check are playable.
                BisSubgroup parsedSubgroup = new BisSubgroup()
                {
                    IsSupported = !isAuracastsPublishingEnabled && isSupported,
                    IsEncrypted = parsedFoundSourceBleData.IsAuracastsPublishingEnabled,
                    ProgramInfo = GetParsedLtvValue(metadataLtv, 3),
                    Language = GetParsedLtvValue(metadataLtv, 4),
                    SamplingFrequency = GetParsedLtvValue(codecConfigurationLtv, 1).FirstOrDefault(),
                    Rssi = parsedFoundSourceBleData.Rssi,
                    BluetoothAddress = parsedFoundSourceBleData.BluetoothAddress,
                    Bises = bleDataLtvPairs
                };

                parsedSubgroups.Add(parsedSubgroup);
            }
        }

        return parsedSubgroups;
    }

    private byte[] GetParsedLtvValue(IDictionary<byte, byte[]> parsedMetadata, byte type)
    {
        // A missing type yields an empty array. Callers then decode an empty string, or
        // FirstOrDefault gives 0.
        if (parsedMetadata.TryGetValue(type, out byte[]? value) == false)
            return Array.Empty<byte>();

        return value;
    }

    /// <summary>
    /// Intermediate result for one subgroup, turned into an AuracastStream by
    /// CreateAuracastStreamsFromFoundSource.
    /// </summary>
    private struct BisSubgroup
    {
        public bool IsSupported { get; set; }
        public bool IsEncrypted { get; set; }
        public byte[]? ProgramInfo { get; set; }
        public byte[]? Language { get; set; }
        public byte SamplingFrequency { get; set; }
        public int Rssi { get; set; }
        public byte[]? BluetoothAddress { get; set; }
        public List<Bis>? Bises { get; set; }
    }

    /// <summary>
    /// Raw channel-allocation value and the request bytes built for one BIS.
    /// </summary>
    private struct Bis
    {
        public byte[]? Channel { get; set; }
        public byte[]? RequestLtv { get; set; }
    }

    /// <summary>
    /// Merges the active streams.
    /// If stream is monaural, the other side is empty. 
    /// If stream is binaural, both sides are stored
    /// </summary>
    private AuracastStream? MergeActiveAuracastStreams()
    {
        // Left-side values win whenever both exist. Each channel falls back to the other side's
        // channel, so with only the right stream active both Left and Right refer to the same
        // channel object.
        if (_activeLeftAuracastStream == null && _activeRightAuracastStream == null)
            return null;

        return new AuracastStream()
        {
            Name = _activeLeftAuracastStream?.Name ?? _activeRightAuracastStream?.Name,
            IsSupported = _activeLeftAuracastStream?.IsSupported ?? _activeRightAuracastStream!.IsSupported,
            IsEncrypted = _activeLeftAuracastStream?.IsEncrypted ?? _activeRightAuracastStream!.IsEncrypted,
            ProgramInfo = _activeLeftAuracastStream?.ProgramInfo ?? _activeRightAuracastStream?.ProgramInfo,
            Language = _activeLeftAuracastStream?.Language ?? _activeRightAuracastStream?.Language,
            SamplingsFrequency = _activeLeftAuracastStream?.SamplingsFrequency ?? _activeRightAuracastStream?.SamplingsFrequency,
            Rssi = _activeLeftAuracastStream?.Rssi ?? _activeRightAuracastStream!.Rssi,
            BluetoothAddress = _activeLeftAuracastStream?.BluetoothAddress ?? _activeRightAuracastStream?.BluetoothAddress,
            Left = _activeLeftAuracastStream?.Left ?? _activeRightAuracastStream?.Right,
            Right = _activeRightAuracastStream?.Right ?? _activeLeftAuracastStream?.Left
        };
    }

    private void ChangeSide()
    {
        // In a single-instrument setup the side is reread from the connected instrument. In a
        // paired setup the first connected instrument on a different side is chosen. With only one
        // connected instrument the side stays unchanged, and a warning is logged.
        switch (_hearingModel.CurrentHearingSystem.Configuration)
        {
            case HearingSystemConfiguration.SingleLeft:
            case HearingSystemConfiguration.SingleRight:
                _currentSide = _hearingModel.CurrentHearingSystem.GetConnectedHearingInstrument().Side;
                Logger.Info("No change in active scan side due to monaural configuration");
                return;

            case HearingSystemConfiguration.Paired:
                var previousSide = _currentSide;

                if (_hearingModel.CurrentHearingSystem != null)
                {
                    foreach (var side in _hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments()
                                 .Select(hi => hi.Side))
                    {
                        if (side != _currentSide)
                        {
                            _currentSide = side;
                            Logger.Info("Changed active scan side to {0}", _currentSide);
                            break;
                        }
                    }
                }

                if (previousSide == _currentSide)
                {
                    Logger.Warn("Active scan side did not change");
                }

                break;

            default:
                Logger.Error("No change in active scan side due to unknown hearing system configuration");
                return;
        }
    }

    private async Task<bool> GetSupportedAuracastFeatures()
    {
        Logger.Trace("Get supported features for Auracast requested");
        // The request is the bare opcode byte. The result is true only if the SupportedFeatures
        // reply arrives within the timeout.
        byte[] getSupportedFeatures = { (byte)AuracastOpcode.SupportedFeatures };
        var success = await RequestAuracastOperation(getSupportedFeatures, _currentSide, true);
        return success;
    }

    public async Task<bool> StartScanning()
    {
        return false;
    }

    public async Task<bool> StopScanning()
    {
        return false;
    }

    public async Task<bool> StartStreaming(byte[] leftRequestData, byte[] rightRequestData)
    {
        return false;
    }

    public async Task<bool> StopStreaming()
    {
        return false;
    }

    public async Task<AuracastStream?> GetActiveStreaming()
    {
        return null;
    }

    private async Task<bool> RequestAuracastOperation(byte[] auracastOperation, HearingInstrumentSide side, bool waitForResponse = false)
    {
        // The expected opcode is set before the write so that an immediate reply is recognized. An
        // empty request array throws here.
        _expectedNotificationOpcode = auracastOperation[0];

        try
        {
            // Stored before the property write so the write's own change notification is filtered
            // out as an echo.
            _currentAuracastOperation = auracastOperation;
            _hearingModel.CurrentHearingSystem.InstrumentForSide(side).AuracastOperation = auracastOperation;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to set Auracast operation {0}", auracastOperation.ToValueString());
            return false;
        }

        // Without waiting, success only means the write did not throw.
        return waitForResponse == false || await WaitForResponse();
    }

    private async Task<bool> WaitForResponse()
    {
        // The blocking wait runs on the thread pool so the caller's thread is not blocked. It
        // returns false after the timeout.
        return await Task.Run(() =>
        {
            Logger.Trace("Waiting for notification event ({0})", _expectedNotificationOpcode.ToValueString());
            var waitedForEvent = _notificationEvent.WaitOne(NotificationEventTimeout);
            if (waitedForEvent)
            {
                Logger.Trace("Waited notification event received ({0})", _expectedNotificationOpcode.ToValueString());
                return true;
            }
            else
            {
                Logger.Error("Waited notification event never received ({0})", _expectedNotificationOpcode.ToValueString());
                return false;
            }
        });
    }

    /// <summary>
    /// With disposing false nothing is released, as in the standard dispose pattern.
    /// </summary>
    ~AuracastManager() => Dispose(false);

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        Dispose(true);
    }

    /// <summary>
    /// Only the explicit Dispose path removes the property subscriptions.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        DetachEventHandlers();
    }

    private void DetachEventHandlers()
    {
        _subscriptionLeftHi?.Dispose();
        _subscriptionRightHi?.Dispose();
    }
}

public static class ByteArrayExtensions
{
    /// <summary>
    /// Enumerable.All returns true for an empty array, so an empty array counts as all zeros.
    /// </summary>
    public static bool ContainsOnlyZeros(this byte[] byteArray)
    {
        return byteArray.All(value => value == 0);
    }
}

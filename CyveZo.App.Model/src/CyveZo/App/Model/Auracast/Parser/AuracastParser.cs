/*
 * Decodes Auracast notifications and discovery records from hearing instrument byte payloads into
 * AuracastStream objects and status codes, and builds the request bytes sent back.
 * ParseSupportedFeatures yields the codec, sampling-frequency and frame-duration bitmasks that
 * ParseFoundAuracastSource needs to decide whether each subgroup is supported, so those features
 * must be parsed first. A found source goes through a tag lookup, a walk over its subgroups and
 * BISes, and channel assignment, and produces one stream per subgroup. A streaming-information
 * notification yields a single stream bound to one side. Inputs that fail the length or content
 * checks are logged and answered with default, null, an empty list, false or Undefined.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Extensions;
using Common.Logging;
using Model.Auracast.DataModels;
using Model.Auracast.Enums;
using Model.Auracast.LTV;
using Model.Extensions;

namespace Model.Auracast.Parser
{
    public static class AuracastParser
    {
        /// <summary>
        /// Capabilities reported by the instrument. A default instance has null bitmasks, which
        /// IsBitSet treats as nothing supported.
        /// </summary>
        public struct SupportedFeatures
        {
            /// <summary>
            /// Compared for equality with the first byte of a stream's 5-byte codec ID.
            /// </summary>
            public byte Codec { get; set; }
            /// <summary>
            /// Built from bytes 1 and 2 of the notification, so bit n of byte 1 is index n and bit
            /// n of byte 2 is index 8 + n. A stream's sampling-frequency value v is looked up at
            /// index v - 1.
            /// </summary>
            public BitArray SamplingFrequencies { get; set; }
            /// <summary>
            /// Single byte of bits. A stream's frame-duration value d is looked up at index d
            /// directly, so 0x02 checks bit 2.
            /// </summary>
            public BitArray FrameDuration { get; set; }
        }

        /// <summary>
        /// Intermediate result for one subgroup of a found source.
        /// CreateAuracastStreamsFromFoundSource turns each one into one AuracastStream.
        /// </summary>
        private struct BisSubgroup
        {
            /// <summary>
            /// Result of IsHiSupportedStream for this subgroup's codec configuration.
            /// </summary>
            public bool IsSupported { get; set; }
            /// <summary>
            /// Encryption, RSSI and address are copied from the source-wide 0xE1 entry, so they
            /// hold the same values in every subgroup of one source.
            /// </summary>
            public bool IsEncrypted { get; set; }
            public byte[] ProgramInfo { get; set; }
            public byte[] Language { get; set; }
            /// <summary>
            /// First byte of the codec configuration's 0x01 entry, or 0 when that entry is absent.
            /// </summary>
            public byte SamplingFrequency { get; set; }
            public int Rssi { get; set; }
            public byte[] BluetoothAddress { get; set; }
            public List<Bis> Bises { get; set; }
        }

        /// <summary>
        /// One BIS of a subgroup: its channel entry and its own BLE data.
        /// </summary>
        private struct Bis
        {
            public byte[] Channel { get; set; }
            /// <summary>
            /// Source BLE data with this BIS's index appended as the last byte.
            /// </summary>
            public byte[] BleData { get; set; }
        }

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger(typeof(AuracastParser));

        private const int BluetoothAddressLength = 6;
        /// <summary>
        /// Length of the fixed prefix of a streaming-information payload and of start-stream
        /// request data: 6 address bytes, 1 address type byte, 3 streaming ID bytes, 1 status byte
        /// and 1 RSSI byte.
        /// </summary>
        private const int BleDataLength = 12;
        /// <summary>
        /// Only codes of exactly this length pass CheckBroadcastCode.
        /// </summary>
        private const int BroadcastCodeLength = 16;

        public static SupportedFeatures ParseSupportedFeatures(byte[] supportedFeaturesByteArray)
        {
            // Exactly 4 bytes are accepted: the codec, two bytes of sampling-frequency bits and
            // one byte of frame-duration bits. Any other length returns default, whose null
            // bitmasks make every found stream unsupported.
            if (supportedFeaturesByteArray.Length < 4)
            {
                Logger.Error("Supported features notification is too short");

                return default;
            }

            if (supportedFeaturesByteArray.Length > 4)
            {
                Logger.Error("Supported features notification is too long");

                return default;
            }

            // AsSpan(1, 2) copies bytes 1 and 2. BitArray orders bits least significant first
            // within each byte, which is what the index arithmetic in IsHiSupportedStream relies
            // on.
            return new SupportedFeatures
            {
                Codec = supportedFeaturesByteArray[0],
                SamplingFrequencies = new BitArray(supportedFeaturesByteArray.AsSpan(1, 2).ToArray()),
                FrameDuration = new BitArray(new[] { supportedFeaturesByteArray[3] })
            };
        }

        public static AuracastStream ParseStreamingInformation(HearingInstrumentSide side, byte[] payload)
        {
            // The first 12 bytes are the fixed BLE data. Anything after them is LTV data, which
            // may be empty.
            if (payload.Length < BleDataLength)
            {
                Logger.Error("Streaming Information notification is too short. Payload: {0}", payload.ToValueString());

                return null;
            }

            // Byte 11 is the last byte of the BLE data. It is logged here as the BIS index.
            Logger.Trace("Start parsing Streaming Information, Side: {0}, BisIndex {1}, Payload: {2}", side.ToValueString(), payload[11].ToValueString(), payload.ToValueString());

            var bleData = payload.AsSpan(0, BleDataLength).ToArray();
            // An all-zero prefix means the instrument reports no stream, so no object is built.
            if (bleData.ContainsOnlyZeros())
            {
                Logger.Trace("No valid Streaming Information to be parsed");

                return null;
            }

            var ltvData = payload.AsSpan(BleDataLength, payload.Length - BleDataLength);
            // Tag 0xE2 supplies the stream name, 0xE6 a nested LTV with program info and language,
            // and 0xE5 the broadcast code. A missing tag comes back as an empty array.
            var (programInfoValue, languageValue, ccidValue) = GetParsedStreamingInformationValues(LtvHelper.ParseLtv(ltvData.ToArray(), 1));

            if (programInfoValue == null && languageValue == null && ccidValue == null)
            {
                Logger.Error("Unable to parse Streaming Information");

                return null;
            }

            var auracastStream = CreateAuracastStreamFromStreamingInformation(side, bleData, (programInfoValue, languageValue, ccidValue));

            Logger.Trace("Finished parsing Streaming Information");

            return auracastStream;
        }

        public static List<AuracastStream> ParseFoundAuracastSource(byte[] foundSource, SupportedFeatures supportedFeatures)
        {
            Logger.Trace("Start parsing a found Auracast source");

            // The record is accepted only when it has at least 2 bytes and the length that
            // LtvHelper.GetLtvLength derives from its start equals the array length. The LTV
            // entries are then read from offset 2.
            if (foundSource.Length < 2 || LtvHelper.GetLtvLength(foundSource, 0, 2, false) != foundSource.Length)
            {
                Logger.Error("Found source LTV length is invalid");

                return new List<AuracastStream>();
            }

            var ltvData = foundSource.AsSpan(2, foundSource.Length - 2);
            var parsedFoundSourceValues = GetParsedFoundSourceValues(LtvHelper.ParseLtv(ltvData.ToArray(), 2));

            if (parsedFoundSourceValues.Item1 == null && parsedFoundSourceValues.Item2 == null && parsedFoundSourceValues.Item3 == null && parsedFoundSourceValues.Item4 == null)
            {
                Logger.Error("Unable to parse found Auracast source");

                return new List<AuracastStream>();
            }

            // Each parsed subgroup becomes one stream. The list is empty when the 0xE4 or 0xE1
            // entry is too short, the subgroup count is 0, or the first subgroup is truncated.
            var auracastStreams = CreateAuracastStreamsFromFoundSource(parsedFoundSourceValues, supportedFeatures);

            Logger.Trace("Finished parsing a found Auracast source");

            return auracastStreams;
        }

        public static ScanningStatusCodes ParseScanningStatus(byte[] payload)
        {
            // An empty payload yields Undefined. Only byte 0 is read, and any further bytes are
            // ignored.
            if (payload.Length < 1)
            {
                Logger.Error("Auracast scanning status, but notification didn't have sufficient payload. Payload: {0}", payload.ToValueString());
                return ScanningStatusCodes.Undefined;
            }

            // A byte with no matching enum member is reported as Undefined instead of being cast
            // to an unnamed value.
            if (Enum.IsDefined(typeof(ScanningStatusCodes), payload[0]))
            {
                var scanningStatusCode = (ScanningStatusCodes)payload[0];
                Logger.Info("Auracast scanning status with reason code: {0}", scanningStatusCode.ToValueString());
                return scanningStatusCode;
            }

            Logger.Error("Auracast scanning status with unknown reason code: {0}", payload[0].ToValueString());
            return ScanningStatusCodes.Undefined;
        }

        public static StreamStatusCodes ParseStreamingStatus(byte[] payload)
        {
            // Decoded the same way as the scanning status, against StreamStatusCodes.
            if (payload.Length < 1)
            {
                Logger.Error("Auracast streaming status, but notification didn't have sufficient payload. Payload: {0}", payload.ToValueString());
                return StreamStatusCodes.Undefined;
            }

            if (Enum.IsDefined(typeof(StreamStatusCodes), payload[0]))
            {
                var streamStatusCode = (StreamStatusCodes)payload[0];
                Logger.Info("Auracast streaming status with reason code: {0}", streamStatusCode.ToValueString());
                return streamStatusCode;
            }

            Logger.Error("Auracast streaming status with unknown reason code: {0}", payload[0].ToValueString());
            return StreamStatusCodes.Undefined;
        }

        public static bool CheckStartStreamRequestData(byte[] requestData)
        {
            // Valid request data has a 12-byte prefix that is not all zero. Its first 6 bytes, the
            // Bluetooth address, must also not be all zero. Bytes after the prefix are not
            // inspected.
            if (requestData.Length < BleDataLength)
            {
                Logger.Error("Request data for Auracast streaming is too short");

                return false;
            }

            var bleData = requestData.AsSpan(0, BleDataLength).ToArray();

            if (bleData.ContainsOnlyZeros())
            {
                Logger.Error("No valid Streaming Information to be parsed");

                return false;
            }

            if (ParseStreamingInformationBleData(bleData).Item1.ContainsOnlyZeros())
            {
                Logger.Error("Bluetooth address in request data for Auracast streaming is invalid");

                return false;
            }

            return true;
        }

        public static bool CheckBroadcastCode(AuracastStream auracastStream)
        {
            // Unencrypted streams need no code, whatever BroadcastCode holds.
            if (!auracastStream.IsEncrypted)
            {
                return true;
            }

            if (auracastStream.BroadcastCode == null || auracastStream.BroadcastCode == Array.Empty<byte>())
            {
                Logger.Error("Auracast stream is encrypted but no broadcast code is provided");

                return false;
            }

            // Only a 16-byte code passes. For example, a 15-byte code is logged with its length
            // and rejected.
            if (auracastStream.BroadcastCode?.Length != BroadcastCodeLength)
            {
                Logger.Error("Broadcast code is not the correct length ({0})", auracastStream.BroadcastCode?.Length);

                return false;
            }

            return true;
        }

        public static byte[] CreateEncryptedRequestLtv(byte[] bleData, byte[] code)
        {
            // The result is the BLE data followed by one 0xE5 LTV entry holding the code.
            // ParseStreamingInformation reads that same tag back as the broadcast code.
            var codeLtv = CreateCodeLtv(code);

            var encryptedRequestLtv = new byte[bleData.Length + codeLtv.Length];
            Buffer.BlockCopy(bleData, 0, encryptedRequestLtv, 0, bleData.Length);
            Buffer.BlockCopy(codeLtv, 0, encryptedRequestLtv, bleData.Length, codeLtv.Length);
            return encryptedRequestLtv;
        }

        private static (byte[], byte[], byte[]) GetParsedStreamingInformationValues(IDictionary<byte, byte[]> parsedStreamingInformation)
        {
            // A missing tag yields the shared empty array rather than null. Callers can therefore
            // test presence by length, or by comparing against that instance.
            var programInfoValue = parsedStreamingInformation.TryGetValue(0xE2, out var programInfo) ? programInfo : Array.Empty<byte>();
            var languageValue = parsedStreamingInformation.TryGetValue(0xE6, out var language) ? language : Array.Empty<byte>();
            var ccidValue = parsedStreamingInformation.TryGetValue(0xE5, out var code) ? code : Array.Empty<byte>();

            return (programInfoValue, languageValue, ccidValue);
        }

        private static (byte[], byte[], byte[], byte[]) GetParsedFoundSourceValues(IDictionary<byte, byte[]> parsedSource)
        {
            // Tags 0xE1, 0xE3, 0xE2 and 0xE4 fill Item1 to Item4 in that order. Later code refers
            // to these values only by item number.
            var bleValue = parsedSource.TryGetValue(0xE1, out var ble) ? ble : Array.Empty<byte>();
            var nameValue = parsedSource.TryGetValue(0xE3, out var name) ? name : Array.Empty<byte>();
            var idsValue = parsedSource.TryGetValue(0xE2, out var ids) ? ids : Array.Empty<byte>();
            var bisValue = parsedSource.TryGetValue(0xE4, out var bis) ? bis : Array.Empty<byte>();

            return (bleValue, nameValue, idsValue, bisValue);
        }

        private static List<BisSubgroup> ParseSubgroups((byte[], byte[], byte[], byte[]) parsedFoundSourceValues, SupportedFeatures supportedFeatures)
        {
            var parsedSubgroups = new List<BisSubgroup>();

            // The 0xE4 entry needs at least its subgroup-count byte. The 0xE1 entry needs at least
            // 8 bytes, because ParseFoundSourceBleData reads a flags octet at index 6 and the RSSI
            // at index 7.
            if (parsedFoundSourceValues.Item4.Length < 1 || parsedFoundSourceValues.Item1.Length < BluetoothAddressLength + 2)
            {
                Logger.Error("Found source data is too short");

                return parsedSubgroups;
            }

            var parsedBleInformation = ParseFoundSourceBleData(parsedFoundSourceValues.Item1, parsedFoundSourceValues.Item2);

            var requestIndex = 0;
            // Byte 0 of the 0xE4 entry is the subgroup count. Subgroups follow back to back from
            // index 1, each read by advancing the shared requestIndex.
            var numberOfSubgroups = parsedFoundSourceValues.Item4[requestIndex];
            ++requestIndex;

            for (var i = 0; i < numberOfSubgroups; i++)
            {
                while (requestIndex < parsedFoundSourceValues.Item4.Length)
                {
                    // Each subgroup starts with 7 fixed bytes: the BIS count, a 5-byte codec ID
                    // and the codec-configuration length.
                    if (!HasRemainingBytes(parsedFoundSourceValues.Item4, requestIndex, 7))
                    {
                        // Any truncation returns only the subgroups completed so far. The subgroup
                        // being read is dropped.
                        Logger.Error("Found source subgroup data is truncated");

                        return parsedSubgroups;
                    }

                    var numberOfBises = parsedFoundSourceValues.Item4[requestIndex];
                    ++requestIndex;

                    var codecId = parsedFoundSourceValues.Item4.AsSpan(requestIndex, 5).ToArray();
                    requestIndex += 5;

                    var codecConfigurationLength = parsedFoundSourceValues.Item4[requestIndex];
                    ++requestIndex;

                    // Checks the configuration bytes plus the metadata-length byte that follows
                    // them. For example, a configuration length of 10 needs 11 bytes left.
                    if (!HasRemainingBytes(parsedFoundSourceValues.Item4, requestIndex, codecConfigurationLength + 1))
                    {
                        Logger.Error("Found source codec configuration is truncated");

                        return parsedSubgroups;
                    }

                    var codecConfigurationLtv = parsedFoundSourceValues.Item4.AsSpan(requestIndex, codecConfigurationLength);
                    var parsedCodecConfiguration = LtvHelper.ParseLtv(codecConfigurationLtv.ToArray());
                    requestIndex += codecConfigurationLength;

                    // Support is decided per subgroup, from the first codec ID byte and the
                    // configuration's 0x01 and 0x02 entries.
                    var isHiSupported = IsHiSupportedStream(codecId, parsedCodecConfiguration, supportedFeatures);

                    var metadataLength = parsedFoundSourceValues.Item4[requestIndex];
                    ++requestIndex;

                    if (!HasRemainingBytes(parsedFoundSourceValues.Item4, requestIndex, metadataLength))
                    {
                        Logger.Error("Found source metadata is truncated");

                        return parsedSubgroups;
                    }

                    var metadataLtv = parsedFoundSourceValues.Item4.AsSpan(requestIndex, metadataLength);
                    var parsedMetadata = LtvHelper.ParseLtv(metadataLtv.ToArray());
                    requestIndex += metadataLength;

                    var bises = new List<Bis>();

                    // Each BIS takes 1 index byte, 1 channel-length byte and that many bytes of
                    // channel LTV.
                    for (var j = 0; j < numberOfBises; j++)
                    {
                        if (!HasRemainingBytes(parsedFoundSourceValues.Item4, requestIndex, 2))
                        {
                            Logger.Error("Found source BIS data is truncated");

                            return parsedSubgroups;
                        }

                        var bisIndex = parsedFoundSourceValues.Item4[requestIndex];
                        ++requestIndex;

                        var bisChannelLength = parsedFoundSourceValues.Item4[requestIndex];
                        ++requestIndex;

                        if (!HasRemainingBytes(parsedFoundSourceValues.Item4, requestIndex, bisChannelLength))
                        {
                            Logger.Error("Found source BIS channel data is truncated");

                            return parsedSubgroups;
                        }

                        var bisChannelLtv = parsedFoundSourceValues.Item4.AsSpan(requestIndex, bisChannelLength);
                        var parsedBisChannel = LtvHelper.ParseLtv(bisChannelLtv.ToArray());
                        requestIndex += bisChannelLength;

                        // Each BIS gets its own copy of the source BLE data ending with its index
                        // byte. For example, 7 address and type bytes plus a 3-byte 0xE3 value
                        // give 11 bytes.
                        var bleData = CreateCompleteBleData(parsedBleInformation.Item1, bisIndex);

                        var bis = new Bis
                        {
                            Channel = GetParsedLtvValue(parsedBisChannel, 0x03),
                            BleData = bleData
                        };

                        bises.Add(bis);
                    }

                    var samplingFrequencyValue = GetParsedLtvValue(parsedCodecConfiguration, 0x01);

                    // Program info and language come from metadata tags 0x03 and 0x04. The
                    // remaining fields come from the source-wide BLE information.
                    var bisSubgroup = new BisSubgroup
                    {
                        IsSupported = isHiSupported,
                        IsEncrypted = parsedBleInformation.Item2,
                        ProgramInfo = GetParsedLtvValue(parsedMetadata, 0x03),
                        Language = GetParsedLtvValue(parsedMetadata, 0x04),
                        SamplingFrequency = samplingFrequencyValue.Length > 0 ? samplingFrequencyValue[0] : (byte)0,
                        Rssi = parsedBleInformation.Item3,
                        BluetoothAddress = parsedBleInformation.Item4,
                        Bises = bises
                    };

                    parsedSubgroups.Add(bisSubgroup);
                }
            }

            return parsedSubgroups;
        }

        private static bool HasRemainingBytes(byte[] data, int index, int count)
        {
            // True when count bytes exist from index onward. For example, index 5 with count 3
            // needs a length of at least 8.
            return index + count <= data.Length;
        }

        private static bool IsBitSet(BitArray bits, int index)
        {
            // Null bitmasks and out-of-range indexes count as unset. A default SupportedFeatures,
            // or a sampling value of 0 (index -1), therefore never matches.
            return bits != null && index >= 0 && index < bits.Length && bits[index];
        }

        private static AuracastStream CreateAuracastStreamFromStreamingInformation(HearingInstrumentSide side, byte[] bleData, (byte[], byte[], byte[]) parsedStreamingInformationValues)
        {
            // Only the address from the parsed prefix is used here.
            var parsedBleData = ParseStreamingInformationBleData(bleData);
            // The 0xE6 value is itself LTV data. Its 0x03 entry becomes the program info and its
            // 0x04 entry the language.
            var parsedLpLtv = LtvHelper.ParseLtv(parsedStreamingInformationValues.Item2);
            var (left, right) = CreateAuracastStreamChannels(side, bleData);

            // IsSupported is always true, the sampling frequency is left blank and RSSI is 0. A
            // non-empty 0xE5 value marks the stream encrypted and is kept as its broadcast code.
            // Without a 0xE2 entry the name falls back to "Auracast".
            var auracastStream = new AuracastStream
            {
                Name = parsedStreamingInformationValues.Item1 != Array.Empty<byte>() ? System.Text.Encoding.UTF8.GetString(parsedStreamingInformationValues.Item1) : "Auracast",
                IsSupported = true,
                IsEncrypted = parsedStreamingInformationValues.Item3.Length != 0,
                BroadcastCode = parsedStreamingInformationValues.Item3,
                ProgramInfo = System.Text.Encoding.UTF8.GetString(GetParsedLtvValue(parsedLpLtv, 0x03)),
                Language = System.Text.Encoding.UTF8.GetString(GetParsedLtvValue(parsedLpLtv, 0x04)),
                SamplingsFrequency = "",
                Rssi = 0,
                BluetoothAddress = parsedBleData.Item1,
                Left = left,
                Right = right
            };

            return auracastStream;
        }

        private static List<AuracastStream> CreateAuracastStreamsFromFoundSource((byte[], byte[], byte[], byte[]) parsedFoundSourceValues, SupportedFeatures supportedFeatures)
        {
            // The name is decoded once from the 0xE2 entry and shared by every stream of the
            // source. Each stream's BroadcastCode starts empty.
            var name = System.Text.Encoding.UTF8.GetString(parsedFoundSourceValues.Item3);
            var bisSubgroups = ParseSubgroups(parsedFoundSourceValues, supportedFeatures);
            var auracastStreams = new List<AuracastStream>();

            // Streams are added in subgroup order, so list position matches subgroup position.
            foreach (var parsedSubgroup in bisSubgroups)
            {
                var (left, right) = CreateAuracastStreamChannels(parsedSubgroup);

                var auracastStream = new AuracastStream
                {
                    Name = name,
                    IsSupported = parsedSubgroup.IsSupported,
                    IsEncrypted = parsedSubgroup.IsEncrypted,
                    BroadcastCode = Array.Empty<byte>(),
                    ProgramInfo = System.Text.Encoding.UTF8.GetString(parsedSubgroup.ProgramInfo),
                    Language = System.Text.Encoding.UTF8.GetString(parsedSubgroup.Language),
                    SamplingsFrequency = GetSamplingFrequencyDescription(parsedSubgroup.SamplingFrequency),
                    Rssi = parsedSubgroup.Rssi,
                    BluetoothAddress = parsedSubgroup.BluetoothAddress,
                    Left = left,
                    Right = right
                };

                auracastStreams.Add(auracastStream);
            }

            return auracastStreams;
        }

        private static (AuracastStreamChannel, AuracastStreamChannel) CreateAuracastStreamChannels(HearingInstrumentSide side, byte[] bleData)
        {
            AuracastStreamChannel left;
            AuracastStreamChannel right;

            // Only the channel for the given side is created and the other is null. Any side other
            // than Left is treated as Right.
            if (side == HearingInstrumentSide.Left)
            {
                left = new AuracastStreamChannel
                {
                    BleData = bleData
                };

                right = null;
            }
            else
            {
                left = null;

                right = new AuracastStreamChannel
                {
                    BleData = bleData
                };
            }

            return (left, right);
        }

        private static (AuracastStreamChannel, AuracastStreamChannel) CreateAuracastStreamChannels(BisSubgroup parsedSubgroup)
        {
            var left = new AuracastStreamChannel();
            var right = new AuracastStreamChannel();

            // The first BIS that resolves to Left fills the left channel, and the first that
            // resolves to Right fills the right one. Later BISes for an already filled side are
            // ignored.
            foreach (var bis in parsedSubgroup.Bises)
            {
                if (left.BleData == null && GetSide(bis.Channel) == HearingInstrumentSide.Left)
                {
                    left.BleData = bis.BleData;
                }
                else if (right.BleData == null && GetSide(bis.Channel) == HearingInstrumentSide.Right)
                {
                    right.BleData = bis.BleData;
                }
            }

            // A one-sided subgroup copies its only BLE data into the other channel, so both sides
            // use the same BIS. With no BISes, both channels keep null BleData.
            if (left.BleData == null && right.BleData != null)
            {
                left.BleData = right.BleData;
            }
            else if (right.BleData == null && left.BleData != null)
            {
                right.BleData = left.BleData;
            }

            return (left, right);
        }

        private static byte[] CreateCompleteBleData(byte[] bleData, byte bisIndex)
        {
            // The copy is one byte longer than the input, with bisIndex as its last byte.
            var completeBleData = new byte[bleData.Length + 1];
            Buffer.BlockCopy(bleData, 0, completeBleData, 0, bleData.Length);
            completeBleData[bleData.Length] = bisIndex;
            return completeBleData;
        }

        private static byte[] CreateCodeLtv(byte[] code)
        {
            var ltv = Array.Empty<byte>();
            ltv = ltv.AddLtvStructure(0xE5, code);

            return ltv;
        }

        private static (byte[], byte, byte[], byte, byte) ParseStreamingInformationBleData(byte[] bleData)
        {
            // Splits the 12-byte prefix at fixed offsets: address 0-5, address type 6, streaming
            // ID 7-9, status 10 and RSSI 11. The caller must supply at least 12 bytes.
            var bluetoothAddress = bleData.AsSpan(0, BluetoothAddressLength).ToArray();
            var bluetoothAddressType = bleData[BluetoothAddressLength];
            var streamingId = bleData.AsSpan(BluetoothAddressLength + 1, 3).ToArray();
            var streamStatus = bleData[BleDataLength - 2];
            var rssi = bleData[BleDataLength - 1];

            return (bluetoothAddress, bluetoothAddressType, streamingId, streamStatus, rssi);
        }

        private static (byte[], bool, int, byte[]) ParseFoundSourceBleData(byte[] bleValue, byte[] idsValue)
        {
            var bluetoothAddress = bleValue.AsSpan(0, BluetoothAddressLength).ToArray();
            // Byte 6 is a bit field. Bit 0 gives the address type as 0 or 1, and bit 2 gives the
            // encryption flag.
            var addressTypeOctet = new BitArray(new[] { bleValue[BluetoothAddressLength] });
            var addressType = Convert.ToByte(addressTypeOctet[0]);
            _ = addressTypeOctet[1];
            var encrypted = addressTypeOctet[2];
            _ = addressTypeOctet[3];
            _ = addressTypeOctet[4];
            _ = new[] { Convert.ToByte(addressTypeOctet[5]), Convert.ToByte(addressTypeOctet[6]), Convert.ToByte(addressTypeOctet[7]) };
            // Byte 7 is reinterpreted as signed, so 0xC4 becomes -60.
            var rssi = (sbyte)bleValue[BluetoothAddressLength + 1];

            // The rebuilt BLE data holds the 6 address bytes, the address-type bit widened to a
            // byte, and then the whole 0xE3 value.
            var bleData = new byte[BluetoothAddressLength + 1 + idsValue.Length];
            Buffer.BlockCopy(bluetoothAddress, 0, bleData, 0, BluetoothAddressLength);
            bleData[BluetoothAddressLength] = addressType;
            Buffer.BlockCopy(idsValue, 0, bleData, BluetoothAddressLength + 1, idsValue.Length);

            return (bleData, encrypted, rssi, bluetoothAddress);
        }

        private static bool IsHiSupportedStream(byte[] codecId, IDictionary<byte, byte[]> codecConfigurationLtv, SupportedFeatures supportedFeatures)
        {
            var samplingFrequencyValue = GetParsedLtvValue(codecConfigurationLtv, 0x01);
            var frameDurationValue = GetParsedLtvValue(codecConfigurationLtv, 0x02);

            // A missing codec ID, sampling-frequency entry or frame-duration entry makes the
            // stream unsupported without consulting the features.
            if (codecId.Length == 0 || samplingFrequencyValue.Length == 0 || frameDurationValue.Length == 0)
            {
                Logger.Warn("HI does not support the Auracast stream, codec configuration is incomplete");

                return false;
            }

            var codecIdStream = codecId[0];
            var samplingFrequencyStream = samplingFrequencyValue[0];
            var frameDurationStream = frameDurationValue[0];

            // All three must match. For example, sampling value 0x08 checks bit 7 (the top bit of
            // the first bitmask byte), and frame-duration value 0x02 checks bit 2.
            var isHiSupported =
                supportedFeatures.Codec == codecIdStream &&
                IsBitSet(supportedFeatures.SamplingFrequencies, samplingFrequencyStream - 1) &&
                IsBitSet(supportedFeatures.FrameDuration, frameDurationStream);

            if (isHiSupported)
            {
                Logger.Trace("HI supports the Auracast stream, Codec: {0}, Sampling Frequency: {1}, Frame Duration: {2}",
                    GetCodecDescription(codecIdStream), GetSamplingFrequencyDescription(samplingFrequencyStream), GetFrameDurationDescription(frameDurationStream));
            }
            else
            {
                Logger.Warn("HI does not support the Auracast stream, Codec: {0}, Sampling Frequency: {1}, Frame Duration: {2}",
                    GetCodecDescription(codecIdStream), GetSamplingFrequencyDescription(samplingFrequencyStream), GetFrameDurationDescription(frameDurationStream));
            }

            return isHiSupported;
        }

        private static byte[] GetParsedLtvValue(IDictionary<byte, byte[]> parsedMetadata, byte type)
        {
            // A missing tag gives an empty array. Callers can then check the length before
            // indexing, or decode it to an empty string, without handling null.
            return !parsedMetadata.TryGetValue(type, out var result) ? Array.Empty<byte>() : result;
        }

        private static HearingInstrumentSide GetSide(byte[] bisChannel)
        {
            // Missing channel data defaults to Left, and so does any value other than 0x01 or
            // 0x02.
            if (bisChannel == null || bisChannel == Array.Empty<byte>())
            {
                return HearingInstrumentSide.Left;
            }

            var channel = bisChannel[0];

            return channel switch
            {
                0x01 => HearingInstrumentSide.Left,
                0x02 => HearingInstrumentSide.Right,
                _ => HearingInstrumentSide.Left,
            };
        }

        private static string GetCodecDescription(byte codec)
        {
            // Used only for log text. Values not listed read as "Unknown".
            return codec switch
            {
                0x00 => "µ-law log",
                0x01 => "A-law log",
                0x02 => "CVSD",
                0x03 => "Transparent",
                0x04 => "Linear PCM",
                0x05 => "mSBC",
                0x06 => "LC3",
                0x07 => "G.729A",
                0xFF => "Vendor Specific",
                _ => "Unknown",
            };
        }

        private static string GetSamplingFrequencyDescription(byte samplingFrequency)
        {
            // Besides logging, this text becomes each found stream's SamplingsFrequency. A value
            // of 0 (no configuration entry) or any value not listed gives "Unknown".
            return samplingFrequency switch
            {
                0x01 => "8 kHz",
                0x02 => "11.025 kHz",
                0x03 => "16 kHz",
                0x04 => "22.05 kHz",
                0x05 => "24 kHz",
                0x06 => "32 kHz",
                0x07 => "44.1 kHz",
                0x08 => "48 kHz",
                0x09 => "88.2 kHz",
                0x0A => "96 kHz",
                0x0B => "176.4 kHz",
                0x0C => "192 kHz",
                0x0D => "384 kHz",
                _ => "Unknown",
            };
        }

        private static string GetFrameDurationDescription(byte frameDuration)
        {
            // Used only in the support log messages. Values not listed read as "Unknown".
            return frameDuration switch
            {
                0x01 => "7.5 ms",
                0x02 => "10 ms",
                _ => "Unknown",
            };
        }
    }
}

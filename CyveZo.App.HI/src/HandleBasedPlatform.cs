/*
 * Gives an HI device property access over GATT through one command characteristic and one
 * notification characteristic. Reads, writes and notification choices become small frames (a
 * command byte, then a handle byte and any payload), encrypted by the current encoder and written
 * to the command characteristic. Encrypted replies arrive on the notification characteristic,
 * Notification dispatches them by their first byte, and they complete the per-handle waits in
 * _waitQueue that GetData, Read and WaitForResponse block on. Trusted-bond setup (boot, passcode,
 * DFU or a stored shared secret) reads the public key and challenge, swaps in an AES encoder and
 * confirms the bond through RespondWithAuth. InitializePlatform must run first, because it
 * resolves the characteristics and creates the MIC configuration that most later methods
 * dereference; Disconnected resets discovery and fails every outstanding wait.
 */
using CyveZo.App.BLE;
using CyveZo.App.BLEExtensions;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI.Device;
using CyveZo.App.HI.Direct;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.Platform;
using CyveZo.XPlatform.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Inherits encoder, device, serverDescription, properties, listeners and State from the base
    /// class and uses them directly. Implements IHIPlatformCrypto by exposing the session encoder
    /// through Encrypt and Decrypt.
    /// </summary>
    internal class HandleBasedPlatform : CharacteristicsBasedPlatform, CyveZo.App.HI.IHIPlatformCrypto
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HandleBasedPlatform>();
        /// <summary>
        /// Resolved by DiscoverGNCharacteristics from the DFU or normal constant set depending on
        /// _dfuMode. The battery, FIT config and firmware characteristics come from separate
        /// services, are looked up elsewhere and may stay null.
        /// </summary>
        private CyveZo.App.BLE.IBLECharacteristics _gnVersion;
        private CyveZo.App.BLE.IBLECharacteristics _gnNotification;
        private CyveZo.App.BLE.IBLECharacteristics _gnCommand;
        private CyveZo.App.BLE.IBLECharacteristics _gnTrustedAppChallenge;
        private CyveZo.App.BLE.IBLECharacteristics _gnSecurityCap;
        private CyveZo.App.BLE.IBLECharacteristics _gnPublicKey;
        private CyveZo.App.BLE.IBLECharacteristics _gnPasscodeRetryAttemptsLeft;
        private CyveZo.App.BLE.IBLECharacteristics _gnBatteryLevel;
        private CyveZo.App.BLE.IBLECharacteristics _fitProtocolConfig;
        private CyveZo.App.BLE.IBLECharacteristics _firmwareRevisionCharacteristic;
        /// <summary>
        /// RespondWithAuth decodes the decrypted auth reply from byte 1 onward as UTF-8 and
        /// compares it with this text; any other text ends in DecryptErrorException.
        /// </summary>
        private const string EncryptionResponse = "HI says hi";
        private DiscoverProperties _deviceDiscovery = null;
        /// <summary>
        /// First byte of every frame written to the command characteristic. Read frames send the
        /// low byte of a handle after it.
        /// </summary>
        private const byte GnCommandSetNotify = 1;
        private const byte GnCommandGetNotify = 2;
        private const byte GnCommandWriteHandle = 3;
        private const byte GnCommandReadHandles = 4;
        private const byte GnCommandReadBlob = 5;
        private const byte GnCommandDiscover = 6;
        /// <summary>
        /// First byte of frames received on the notification characteristic, on which Notification
        /// dispatches. HandleNotification also compares record handles with the values of the
        /// discover-last and error-code constants when it orders records.
        /// </summary>
        private const byte GnNotifyResponseAccepted = 1;
        private const byte GnNotifyNotificationBitfield = 2;
        private const byte GnNotifyHandleReadout = 3;
        private const byte GnNotifyHandleNotification = 4;
        private const byte GnNotifyHandleBlobReadout = 5;
        private const byte GnNotifyDiscoverResponse = 6;
        private const byte GnNotifyDiscoverLastResponse = 7;
        private const byte GnNotifyErrorCode = 8;
        private const byte GnNotifyMicErrorCode = 9;
        /// <summary>
        /// Values of the low two bits of byte 4 of the security capability data, chosen in
        /// ReadTrustConnectionParameters; a value of 0 selects HIPlatformTrustedBondMethod.None.
        /// </summary>
        private const int SecurityCapabilityAppDirect = 1;
        private const int SecurityCapabilityPasscode = 2;
        private const int SecurityCapabilityDFU = 3;
        /// <summary>
        /// Read with BitConverter from bytes 0–1 and 2–3 of the security capability data, and
        /// passed to every P6TrustKeyHandler created here.
        /// </summary>
        private ushort _version;
        private ushort _appKeyIndex;

        private readonly bool _dfuMode;
        /// <summary>
        /// Given to each new AESDeEncoder; each bond path builds a fresh encoder from it.
        /// </summary>
        private readonly byte[] _baseKey;
        /// <summary>
        /// Service UUIDs searched for the command, notification and security characteristics.
        /// </summary>
        private readonly List<Guid> _services;
        /// <summary>
        /// Created in InitializePlatform. Disconnected calls Interrupt on it, and
        /// WaitForHiDisconnectAsync and UpdateCharacteristics treat a
        /// BLEDeviceDisconnectedException from its Delay as a disconnect.
        /// </summary>
        private DelayWait _waitHandle;
        /// <summary>
        /// Assigned when InitializeProperty creates the PlatformNotify property; while it is null
        /// Notification skips forwarding raw frames.
        /// </summary>
        private PlatformNotify _platformNotify;
        /// <summary>
        /// A default DateTime means no challenge has been read yet, and GetChallenge then skips its
        /// spacing delay.
        /// </summary>
        private DateTime _lastChallenge = new DateTime();
        /// <summary>
        /// True only while a bond is being created. In this state Notification sends frames that
        /// arrive before bonding to the bond wait, and Disconnect keeps the AES encoder instead of
        /// resetting to passthrough.
        /// </summary>
        private bool _inTrustedBondCreation = false;
        /// <summary>
        /// State of the one blob read being tracked: the characteristic and the bytes gathered so
        /// far. A new long read in GetData overwrites both.
        /// </summary>
        private GATTCharacteristic _onGoingBlobRequest = null;
        private MemoryStream _blobResponse = null;
        /// <summary>
        /// How long WaitForHiDisconnectAsync waits for the device to drop the link during a boot
        /// bond before it reports a timeout.
        /// </summary>
        private static readonly TimeSpan TimeOutForCreatingTrustedBond = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Cleared by Disconnected so that the next DiscoverGNCharacteristics resolves every
        /// characteristic again on the new connection.
        /// </summary>
        private bool _fullCharacteristicsDiscovered = false;
        /// <summary>
        /// 16 bytes with one bit per handle, where bit handle-1 asks the device to report that
        /// handle. WriteNotificationVector sends it after the set-notify byte as a 17-byte frame.
        /// </summary>
        private BitVector _notificationVector = new BitVector(new byte[16]);
        /// <summary>
        /// Non-null only between DisablePlatform and ResumePlatform, holding the vector that was in
        /// force before disabling.
        /// </summary>
        private BitVector _previousNotificationVector = null;
        private TrustedBondInformation _bondInformation;
        private MicSecurityConfiguration _micSecurityConfiguration;
        /// <summary>
        /// Set only when a bond is created or established here; it is null before that.
        /// </summary>
        public override TrustedBondInformation? CurrentTrustedBondInformation => _bondInformation;
        /// <summary>
        /// True while AddChangeListeners registers listeners, so each SetNotificationFlag skips its
        /// own write and one combined write goes out afterwards.
        /// </summary>
        private bool _skipWriteNotificationVector = false;

        /// <summary>
        /// Only stores the arguments; no characteristic or encoder is usable until
        /// InitializePlatform runs.
        /// </summary>
        internal HandleBasedPlatform(bool dfuMode, byte[] baseKey, List<Guid> services)
        {
            _dfuMode = dfuMode;
            _baseKey = baseKey;
            _services = services;
        }

        public override async Task InitializePlatform(IBLEDevice bleDevice, GATTServerDescription gattServerDescription)
        {
            // Created before anything else so that delays and the Interrupt call in Disconnected
            // have a target.
            _waitHandle = new DelayWait(bleDevice);
            await base.InitializePlatform(bleDevice, gattServerDescription);
            // Must run before reading trust parameters, which reads _gnVersion and _gnSecurityCap
            // and writes to _gnSecurityCap.
            await DiscoverGNCharacteristics();
            // Creates _micSecurityConfiguration. GetData, Read and every bond method call
            // MicEnabled on it, so those calls need this step to have run.
            await ReadTrustConnectionParameters();
        }

        /// <summary>
        /// The single wait shared by RespondWithAuth and Notification. Notification sets it when a
        /// frame answers an auth write, and Disconnected replaces it with a new instance.
        /// </summary>
        private TrustedBondOutstandingWait _trustedBondNotificationHandle = new TrustedBondOutstandingWait();
        /// <summary>
        /// One wait per handle, shared by GetData, Read and blob reads. A second request for the
        /// same handle reuses and resets the existing entry instead of adding one.
        /// </summary>
        private Dictionary<int, OutstandingWait> _waitQueue = new Dictionary<int, OutstandingWait>();

        /// <summary>
        /// Gathers a long value in chunks. Each chunk is appended, and until the total reaches the
        /// characteristic's Size, or an empty chunk arrives, the next chunk is requested at the
        /// current length. Example: for Size 300 with chunks of 120, 120 and 60, it requests
        /// offsets 120 and 240 and completes once 300 bytes are held.
        /// </summary>
        private void HandleBlobReadOut(byte[] data)
        {
            // Null for the first chunk, because GetData clears it when it starts a blob read.
            if (_blobResponse == null)
            {
                _blobResponse = new MemoryStream();
            }
            _blobResponse.Write(data, 0, data.Length);
            // An empty chunk also ends the read, so the result can be shorter than Size.
            if (_blobResponse.Length >= _onGoingBlobRequest.Size || data.Length == 0)
            {
                byte[] output = _blobResponse.ToArray();
                // The cached property and the trace log are updated only when a wait exists for
                // the handle. The wait is completed before listeners run.
                if (_waitQueue.TryGetValue(_onGoingBlobRequest.Handle, out var wait))
                {
                    wait.Success = true;
                    wait.Result = output;
                    wait.Handle.Set();
                    var ch = serverDescription.LookupCharacteristicsByHandle(_onGoingBlobRequest.Handle);
                    if (ch != null)
                    {
                        if (properties.TryGetValue(ch.RefName, out IHIProperty prop))
                        {
                            (prop as PlatformProperty).Data = output;
                        }
                        logger.Trace("{0} ReadOut {1} Value {2}", device.UUID, _onGoingBlobRequest.Handle, new LogArgumentDeferred(() => { return BitConverter.ToString(output); }));
                    }
                }
                // Listeners get the full value whether or not anyone was waiting for it.
                NotifyListeners(_onGoingBlobRequest.Handle, output);
            }
            else
            {
                // The offset is the byte count so far, cast to short in BitConverter byte order.
                // As in other frames, only the low byte of the handle is sent, so the frame is
                // command, handle, offset low, offset high.
                byte[] offset = BitConverter.GetBytes((short)(_blobResponse.Length));
                byte[] request = new byte[] { GnCommandReadBlob, (byte)(_onGoingBlobRequest.Handle & 0xff), offset[0], offset[1] };
                _gnCommand.Write(encoder.Encrypt(request), false);
            }
        }

        /// <summary>
        /// Replies to read-handle commands use the same handle/size/value layout as notifications.
        /// Passing true also completes each record's wait.
        /// </summary>
        private void HandleReadOut(byte[] data)
        {
            HandleNotification(data, true);
        }


        /// <summary>
        /// Replaces the whole local vector with the one the device reports, so the next
        /// WriteNotificationVector sends the device's state plus any later local changes.
        /// </summary>
        private void HandleNotificationVector(byte[] data)
        {
            _notificationVector = new BitVector(data);
        }

        /// <summary>
        /// Part of IHIPlatformCrypto. It throws unless State is TrustedConnected, because before
        /// that encoder may be the PassthroughDeEncoder set in Disconnect or an AES encoder still
        /// mid-handshake.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            if (State != HIPlatformConnectionState.TrustedConnected)
            {
                throw new NoTrustedBondException(device);
            }
            return encoder.Encrypt(data);
        }

        /// <summary>
        /// Uses the same TrustedConnected rule as Encrypt.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            if (State != HIPlatformConnectionState.TrustedConnected)
            {
                throw new NoTrustedBondException(device);
            }
            return encoder.Decrypt(data);
        }

        /// <summary>
        /// Each bond path copies DebugHook into the AES encoder it creates; the setter also updates
        /// the current encoder so a hook set later reaches it.
        /// </summary>
        public override IHIPlatformDebugHook DebugHook
        {
            get => base.DebugHook;
            set
            {
                base.DebugHook = value;
                if (encoder != null)
                {
                    encoder.DebugHook = value;
                }
            }
        }

        /// <summary>
        /// Parses 3-byte records of command, handle and status. Only records for write-handle or
        /// read-handle commands are acted on: they fail that handle's wait and store the status.
        /// Example: bytes 03 05 02 fail the wait for handle 5 with ErrorCode 2. Trailing bytes
        /// shorter than a record are ignored.
        /// </summary>
        private void HandleErrorCode(byte[] data)
        {
            const int errorRecordSize = 3;
            int offset = 0;
            while (data.Length - offset >= errorRecordSize)
            {
                byte errorCode = data[offset++]; // ErrorCode
                int handle = data[offset++];
                byte platformStatus = data[offset++];
                // Handle 0 is skipped, and a handle with no wait queued is ignored.
                if (handle > 0)
                {
                    switch (errorCode)
                    {
                        case GnCommandWriteHandle:
                        case GnCommandReadHandles:
                            if (_waitQueue.TryGetValue(handle, out OutstandingWait wait))
                            {
                                wait.Success = false;
                                wait.ErrorCode = platformStatus;
                                wait.Handle.Set();
                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Parses records of handle, size and value, then for each one updates the cached property,
        /// completes the wait when fromRead is set, and notifies listeners. Records are delivered
        /// in a chosen order: the last record whose handle equals the discover-last value comes
        /// first, then records equal to the error-code value in reverse arrival order, then the
        /// rest in arrival order.
        /// </summary>
        private void HandleNotification(byte[] data, bool fromRead = false)
        {
            // Before bonding, handle data is dropped for interface types below P5; P5 and later
            // accept it on an unbonded link.
            if (State != HIPlatformConnectionState.TrustedConnected && InterfaceType < HIInterfaceType.P5)
            {
                return;
            }
            List<NotificationPair> pairs = new List<NotificationPair>();

            int offset = 0;
            NotificationPair discoverLast = null;
            // Each record needs at least its handle and size bytes, so a single trailing byte is
            // ignored.
            while (offset < data.Length - 1)
            {
                int handle = data[offset++];
                int size = data[offset++];
                // A record that claims more bytes than remain aborts the whole payload, so records
                // parsed before it are not delivered either.
                if (size > data.Length - offset)
                {
                    // The received data is too small, something odd happens
                    logger.Error("Skipping notification on {0} size {1} isn't in array {2}", handle, size, new LogArgumentDeferred(() => { return BitConverter.ToString(data); }));
                    return;
                }
                byte[] value = new byte[size];
                for (int i = 0; i < value.Length; i++)
                {
                    value[i] = data[offset++];
                }
                // A later record with this handle replaces an earlier one, so only one of them is
                // delivered.
                if (handle == GnNotifyDiscoverLastResponse)
                {
                    discoverLast = new NotificationPair
                    {
                        Handle = handle,
                        Value = value
                    };
                }
                else if (handle == GnNotifyErrorCode)
                {
                    // Each such record is put at the front, so several arrive at listeners in
                    // reverse order.
                    pairs.Insert(0, new NotificationPair
                    {
                        Handle = handle,
                        Value = value
                    });
                }
                else
                {
                    pairs.Add(new NotificationPair
                    {
                        Handle = handle,
                        Value = value
                    });
                }
            }

            if (discoverLast != null)
            {
                // Inserted after the loop so it comes before even the error-code records. Example:
                // arrival order 5, 8a, 7, 8b becomes 7, 8b, 8a, 5.
                pairs.Insert(0, discoverLast);
            }

            foreach (var pair in pairs)
            {
                var ch = serverDescription.LookupCharacteristicsByHandle(pair.Handle);
                // A characteristic with no entry in properties is still passed to listeners
                // through NotifyListeners.
                if (ch != null && properties.TryGetValue(ch.RefName, out IHIProperty prop))
                {
                    (prop as PlatformProperty).Data = pair.Value;
                }
                if (fromRead && _waitQueue.TryGetValue(pair.Handle, out OutstandingWait wait))
                {
                    wait.Success = true;
                    wait.Result = pair.Value;
                    wait.Handle.Set();
                }
                NotifyListeners(pair.Handle, pair.Value);
            }
        }

        /// <summary>
        /// Parses 19-byte records: handle, instance, feature bits, then a 16-byte UUID in reversed
        /// byte order. Each record is reported to _deviceDiscovery, and trailing bytes shorter than
        /// a record are ignored.
        /// </summary>
        private void HandleDiscovery(byte[] data)
        {
            const int discoveryRecordSize = 3 + 16;
            int offset = 0;
            while (data.Length - offset >= discoveryRecordSize)
            {
                int handle = data[offset++];
                byte inst = data[offset++];
                byte features = data[offset++];
                byte[] uuid = new byte[16];
                for (int i = 0; i < uuid.Length; i++)
                {
                    // Order reversed
                    uuid[15 - i] = data[offset++];
                }

                // Swap certain bytes
                var swap4 = new byte[4];
                // Guid(byte[]) reads its first 4, 2 and 2 bytes as little-endian fields, so each
                // of those groups is reversed in place after the full reversal. The last 8 bytes
                // are used as they stand.
                var swap2 = new byte[2];
                Array.Copy(uuid, 0, swap4, 0, swap4.Length);
                Array.Reverse(swap4);
                Array.Copy(swap4, 0, uuid, 0, swap4.Length);
                Array.Copy(uuid, 4, swap2, 0, swap2.Length);
                Array.Reverse(swap2);
                Array.Copy(swap2, 0, uuid, 4, swap2.Length);
                Array.Copy(uuid, 6, swap2, 0, swap2.Length);
                Array.Reverse(swap2);
                Array.Copy(swap2, 0, uuid, 6, swap2.Length);

                Guid guid = new Guid(uuid);
                // Bits 0, 1 and 2 of the feature byte map to Read, Write and Notify.
                var bv = new BitVector(new[] { features }, 3, new[] { "Read", "Write", "Notification" });
                PlatformHandleOperation operation = PlatformHandleOperation.Read;
                if (bv[0])
                {
                    operation |= PlatformHandleOperation.Read;
                }
                if (bv[1])
                {
                    operation |= PlatformHandleOperation.Write;
                }
                if (bv[2])
                {
                    operation |= PlatformHandleOperation.Notify;
                }
                // _deviceDiscovery is created in UpdatePropertiesFromChallenge; Notification calls
                // this method only when it is non-null.
                _deviceDiscovery.DiscoveredService(handle, guid, inst, operation);
            }
        }

        /// <summary>
        /// Sends the set-notify command followed by the 16 vector bytes as one encrypted 17-byte
        /// frame. It is skipped while AddChangeListeners batches changes; otherwise it is sent when
        /// forced, when bonded, or on interface types above P4.
        /// </summary>
        private async Task WriteNotificationVector(bool force = false)
        {
            if (!_skipWriteNotificationVector)
            {
                // DisablePlatform and EstablishTrustedBond pass force so the vector goes out
                // whatever the state.
                if (force || State == HIPlatformConnectionState.TrustedConnected || InterfaceType > HIInterfaceType.P4)
                {
                    // A BLEDeviceException from the write is swallowed, so callers are not told,
                    // and the local vector keeps the change.
                    try
                    {
                        await _gnCommand?.Write(
                            new DataToWrite(() =>
                            {
                                byte[] raw = new byte[17];
                                raw[0] = GnCommandSetNotify;
                                logger.Debug("...\n{0}\n", _notificationVector);
                                _notificationVector.CopyTo(raw, 1);
                                return encoder.Encrypt(raw);
                            })
                            , false);
                    }
                    catch (BLEDeviceException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Saves the vector only if none is saved yet, so a second disable before a resume keeps
        /// the original rather than the cleared vector. It then clears every bit and force-writes
        /// the frame so the device stops reporting before the base class disables.
        /// </summary>
        public override async Task DisablePlatform()
        {
            if (_previousNotificationVector == null)
            {
                _previousNotificationVector = new BitVector(_notificationVector);
            }
            for (int i = 0; i < _notificationVector.FlagCount; i++)
            {
                _notificationVector[i] = false;
            }
            await WriteNotificationVector(true);
            await base.DisablePlatform();
        }

        /// <summary>
        /// Restores only the local vector and returns true when a saved vector existed; the device
        /// receives it with the next WriteNotificationVector call.
        /// </summary>
        public override Task ResumePlatform()
        {
            if (_previousNotificationVector == null)
            {
                logger.Trace("Resume Platform - Nothing to resume");
                return Task.FromResult(false);
            }
            _notificationVector = new BitVector(_previousNotificationVector);
            _previousNotificationVector = null;

            return Task.FromResult(true);
        }

        /// <summary>
        /// Handles frames from the notification characteristic, or from the challenge
        /// characteristic in DFU mode before bonding. Outside DFU a frame is a type byte followed
        /// by ciphertext; in DFU the whole frame is decrypted, but byte 0 is still read as the
        /// type. An empty frame throws at r[0] and reaches the general catch, which reconnects.
        /// </summary>
        private void Notification(IBLECharacteristics characteristics)
        {
            try
            {
                // Frames are decrypted and dispatched when bonded, or when connected without a
                // bond and no bond is being created.
                if (State == HIPlatformConnectionState.TrustedConnected
                    || (!_inTrustedBondCreation && State == HIPlatformConnectionState.NotTrustedConnected))
                {
                    byte[] r = characteristics.Data;
                    byte type = r[0];
                    switch (type)
                    {
                        // These checks run on the raw type before decryption. A MIC error while
                        // MIC is on, or an accepted response outside DFU on an already-working
                        // link, throws and ends in NotifyLostTrustedConnection through the catch
                        // below.
                        case GnNotifyMicErrorCode:
                            if (_micSecurityConfiguration.MicEnabled())
                            {
                                throw new MicValidationException("HI returned MIC validation failed");
                            }
                            break;

                        case GnNotifyResponseAccepted:
                            if (!_dfuMode)
                            {
                                throw new HiHijackException("HI created trusted bond with 3rd party app");
                            }
                            break;
                    }

                    // c is the header length: 1 for the type byte outside DFU, 0 in DFU. Example:
                    // a 21-byte frame outside DFU decrypts bytes 1 to 20.
                    int c = _dfuMode ? 0 : 1;
                    byte[] data = new byte[(r.Length - c)];
                    Array.Copy(r, c, data, 0, data.Length);
                    byte[] plain = encoder.Decrypt(data);
                    if (_platformNotify != null)
                    {
                        // PlatformNotify gets the plaintext with the type byte put back in front
                        // outside DFU, so it sees the same layout as the raw frame.
                        byte[] notifyRaw = new byte[plain.Length + c];
                        if (!_dfuMode)
                        {
                            notifyRaw[0] = type;
                        }
                        Array.Copy(plain, 0, notifyRaw, c, plain.Length);

                        // An exception from the PlatformNotify consumer is logged, and dispatch
                        // still goes on.
                        try
                        {
                            _platformNotify.Data = notifyRaw;
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Error setting notification data");
                        }

                    }

                    // Only outside DFU are frames routed by type to the handlers; in DFU mode they
                    // reach only PlatformNotify.
                    if (!_dfuMode)
                    {
                        switch (type)
                        {
                            case GnNotifyResponseAccepted:
                                if (_trustedBondNotificationHandle.InProcess || _inTrustedBondCreation)
                                {
                                    _trustedBondNotificationHandle.InProcess = false;
                                    _trustedBondNotificationHandle.Success = true;
                                    _trustedBondNotificationHandle.Handle.Set();
                                }
                                else
                                {
                                    NotifyLostTrustedConnection();
                                }
                                break;
                            case GnNotifyNotificationBitfield:
                                HandleNotificationVector(plain);
                                break;
                            case GnNotifyHandleBlobReadout:
                                HandleBlobReadOut(plain);
                                break;
                            case GnNotifyHandleReadout:
                                HandleReadOut(plain);
                                break;
                            case GnNotifyHandleNotification:
                                HandleNotification(plain, false);
                                break;
                            case GnNotifyDiscoverResponse:
                            case GnNotifyDiscoverLastResponse:
                                // Discovery replies are dropped until a DiscoverProperties exists.
                                // For the last reply, DiscoveryEnded is called only after its
                                // records are processed.
                                if (_deviceDiscovery != null)
                                {
                                    HandleDiscovery(plain);
                                    if (type == GnNotifyDiscoverLastResponse)
                                    {
                                        _deviceDiscovery.DiscoveryEnded();
                                    }
                                }
                                break;
                            case GnNotifyErrorCode:
                                HandleErrorCode(plain);
                                break;
                        }
                    }
                }
                else if (_trustedBondNotificationHandle.InProcess || _inTrustedBondCreation || InterfaceType == HIInterfaceType.DFU)
                {
                    // Outside the processing states, a frame during bond creation, with an auth
                    // wait pending or on a DFU interface only releases the bond wait.
                    // RespondWithAuth then reads the reply from the characteristic's Data itself.
                    _trustedBondNotificationHandle.InProcess = false;
                    _trustedBondNotificationHandle.Success = true;
                    _trustedBondNotificationHandle.Handle.Set();
                }
                // If not connected, we can have a race. Where the connection is established (from trusted bond)
                // But the disconnect was interpreted from a notification. We disconnect again.
                // Hopefully no race
                else
                {
                    device.Disconnect();
                }
            }
            catch (Exception ex) when (ex is MicValidationException || ex is HiHijackException)
            {
                // MIC and hijack failures drop the trusted connection. Any other exception,
                // including a decrypt failure, goes to the catch below, which disconnects and
                // reconnects.
                logger.Error(ex, "{0}, {1}", ex.Message, ex.StackTrace);
                NotifyLostTrustedConnection();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error in the notification handler, {0}", ex.StackTrace);
                Reconnect(); //Disconnect and reconnect
            }
        }

        /// <summary>
        /// Disconnects and then connects again, in that order.
        /// </summary>
        private async Task Reconnect()
        {
            await device.Disconnect();
            await device.Connect();
        }

        /// <summary>
        /// False until ReadTrustConnectionParameters has created the MIC configuration.
        /// </summary>
        public override bool MICEnabled => _micSecurityConfiguration?.MicEnabled() ?? false;

        /// <summary>
        /// Sends the one-byte discover command encrypted; the replies come back as
        /// discover-response frames that Notification passes to HandleDiscovery.
        /// </summary>
        internal async void Discover()
        {
            byte[] request = new byte[] { GnCommandDiscover };
            await _gnCommand.Write(encoder.Encrypt(request), false);
        }

        /// <summary>
        /// Finds the characteristic for the handle and calls every listener registered for its
        /// UUID. It loops over a copy, so a listener can unregister during the call. A handle
        /// unknown to serverDescription is neither delivered nor logged.
        /// </summary>
        private void NotifyListeners(int handle, byte[] value)
        {
            var serviceCh = serverDescription.LookupCharacteristicsByHandle(handle);
            if (serviceCh != null)
            {
                Guid uuid = new Guid(serviceCh.UUID);
                if (listeners.ContainsKey(uuid))
                {
                    foreach (DataChanged dataProcessor in listeners[uuid].ToArray())
                    {
                        dataProcessor(uuid, value);
                    }
                }
                logger.Trace("{0} Notification {1}:{2} Value {3}", device.UUID, serviceCh.Name, handle, new LogArgumentDeferred(() => { return BitConverter.ToString(value); }));
            }
        }

        /// <summary>
        /// Unsubscribes from notifications, resets the encoder to passthrough unless a bond is
        /// being created, disconnects the base, and then fails and removes every queued wait.
        /// Because of this, a disconnect during bond creation leaves the AES encoder in place.
        /// </summary>
        internal override void Disconnect()
        {
            if (_gnNotification != null)
            {
                _gnNotification.OnCharacteristicChanged -= Notification;
                _gnNotification = null;
            }
            if (!_inTrustedBondCreation)
            {
                encoder = new PassthroughDeEncoder();
            }

            base.Disconnect();
            // These waits fail without the Disconnected flag, so WaitForResponse reports them as
            // HIPlatformException with the wait's current ErrorCode.
            foreach (var outstanding in _waitQueue.Values)
            {
                outstanding.Success = false;
                outstanding.Handle.Set();
            }
            _waitQueue.Clear();
        }

        /// <summary>
        /// A characteristic goes through the command interface when it has a nonzero handle and
        /// needs no bond or a bond exists. Otherwise it is served by the base class's GATT access,
        /// including a bond-protected one read before bonding.
        /// </summary>
        private bool IsHandleControlled(GATTCharacteristic ch)
        {
            return ch.Handle > 0 && (!ch.TrustedBondRequired || State == HIPlatformConnectionState.TrustedConnected);
        }

        /// <summary>
        /// Sends either a single read-handle frame or, for a value too large for one reply, a blob
        /// read at offset 0. It then waits up to 5 seconds in WaitForResponse. The result comes
        /// from the wait filled by HandleNotification or HandleBlobReadOut.
        /// </summary>
        public override async Task<byte[]> GetData(Guid uuid)
        {
            var ch = serverDescription.LookupCharacteristicsByUUID(uuid);
            int handle = ch.Handle;
            if (IsHandleControlled(ch))
            {
                if (ch.TrustedBondRequired && State != HIPlatformConnectionState.TrustedConnected)
                {
                    throw new NoTrustedBondException(device);
                }
                // An existing wait for the handle is reused, so overlapping reads of one handle
                // share one wait and one result.
                if (!_waitQueue.TryGetValue(handle, out OutstandingWait wait))
                {
                    _waitQueue.Add(handle, wait = new OutstandingWait());
                }
                // reservedBytes is the bytes in response to read handle, 3 bytes is for GnNotifyHandleReadout, GnNotifyResponseAccepted, size info
                // add 4 bytes for the mic if it's valid
                int reservedBytes = _micSecurityConfiguration.MicEnabled() ? 8 : 4;
                // Reset before the write so that an earlier Set does not release this wait at
                // once, while a reply that arrives before WaitForResponse starts still leaves it
                // set.
                wait.Handle.Reset();
                await _gnCommand.Write(new DataToWrite(() =>
                {
                    if (ch.Size <= (device.MTU - reservedBytes))
                    {
                        byte[] request = new byte[] { GnCommandReadHandles, (byte)(handle & 0xff) };
                        return encoder.Encrypt(request);
                    }
                    // Blob state is recorded in the frame delegate, at the point the request frame
                    // is built.
                    _onGoingBlobRequest = ch;
                    _blobResponse = null;
                    byte[] request2 = new byte[] { GnCommandReadBlob, (byte)(handle & 0xff), 0, 0 };
                    return encoder.Encrypt(request2);
                }), false);
                // Failures are thrown from WaitForResponse; on success the value stored by the
                // reply handler is returned.
                await WaitForResponse((byte)handle);
                return wait.Result;
            }
            else
            {
                return await base.GetData(uuid);
            }
        }

        /// <summary>
        /// For handled characteristics, writes a frame of the write command, the low byte of the
        /// handle and the data, and passes ch.SafeWrite to the characteristic write. The returned
        /// task is that write's task and no reply frame is awaited. Device-side errors arrive
        /// through HandleErrorCode, which only affects a handle that has a wait queued.
        /// </summary>
        public override Task SetData(Guid uuid, byte[] data)
        {
            var ch = serverDescription.LookupCharacteristicsByUUID(uuid);
            int handle = ch.Handle;
            if (IsHandleControlled(ch))
            {
                if (ch.TrustedBondRequired && State != HIPlatformConnectionState.TrustedConnected)
                {
                    throw new NoTrustedBondException(device);
                }
                return _gnCommand.Write(new DataToWrite(() =>
                    {
                        // Example: handle 0x12 with data AA BB gives 03 12 AA BB before
                        // encryption.
                        byte[] request = new byte[] { GnCommandWriteHandle, (byte)(handle & 0xff) };
                        byte[] raw = new byte[2 + data.Length];
                    request.CopyTo(raw, 0);
                        data.CopyTo(raw, request.Length);
                        logger.Trace("{0} Write {1}:{2} Value {3}", device.UUID, ch.Name, ch.Handle, new LogArgumentDeferred(() => { return BitConverter.ToString(data); }));
                        return encoder.Encrypt(raw);
                    }), ch.SafeWrite);
            }
            else
            {
                return base.SetData(uuid, data);
            }
        }

        /// <summary>
        /// Copies the caller's bytes, encrypts the copy and writes it as it is, with no command or
        /// handle byte added.
        /// </summary>
        internal async Task WriteDataToCommandInterface(byte[] data)
        {
            await _gnCommand.Write(new DataToWrite(() =>
            {
                byte[] raw = new byte[data.Length];
                Array.Copy(data, raw, data.Length);
                return encoder.Encrypt(raw);
            }), false);
        }

        internal override async void AddDeviceListener(Guid uuid)
        {
            await SetNotificationFlag(uuid, true);
        }

        /// <summary>
        /// Any failure while clearing the flag is swallowed, so removing a listener on a lost link
        /// raises nothing.
        /// </summary>
        internal override async void RemoveDeviceListener(Guid uuid)
        {
            try
            {
                await SetNotificationFlag(uuid, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For handled characteristics, sets bit handle-1 in the vector, so handle 1 is bit 0 and
        /// handle 128 is bit 127. Only characteristics marked Notifying change the vector.
        /// Characteristics not handled here use the base listener path instead.
        /// </summary>
        private async Task SetNotificationFlag(Guid uuid, bool flagValue)
        {
            var ch = serverDescription.LookupCharacteristicsByUUID(uuid);
            int handle = ch.Handle;
            if (IsHandleControlled(ch))
            {
                if (ch.Notifying)
                {
                    _notificationVector[handle - 1] = flagValue;
                    try
                    {
                        // A disconnect during the write is ignored; the bit stays set locally and
                        // goes out with a later vector write.
                        await WriteNotificationVector();
                    }
                    catch (BLEDeviceDisconnectedException)
                    {
                    }
                }
            }
            else
            {
                if (flagValue)
                {
                    base.AddDeviceListener(uuid);
                }
                else
                {
                    base.RemoveDeviceListener(uuid);
                }
            }
        }

        /// <summary>
        /// Runs once per connection until Disconnected clears the flag. It clears the references
        /// and then resolves the DFU or normal characteristics in each service found, so the last
        /// service wins. A public key is required, and it throws when no service was found. Only
        /// after that are the optional FIT and firmware characteristics looked up.
        /// </summary>
        private async Task DiscoverGNCharacteristics()
        {
            if (!_fullCharacteristicsDiscovered)
            {
                logger.Trace("Doing GN Property Discovery");
                _gnNotification = null;
                _gnVersion = null;
                _gnTrustedAppChallenge = null;
                _gnSecurityCap = null;
                _gnPublicKey = null;
                _gnPasscodeRetryAttemptsLeft = null;
                _gnCommand = null;
                _fitProtocolConfig = null;
                var services = await device.DiscoverServices(_services);
                foreach (var gnService in services)
                {
                    _gnNotification = await gnService.DiscoverCharacteristic(_dfuMode ? GNConstants.DFUNotify : GNConstants.GNNotify);
                    _gnVersion = await gnService.DiscoverCharacteristic(_dfuMode ? GNConstants.DFUVersion : GNConstants.GNVersion);
                    _gnTrustedAppChallenge = await gnService.DiscoverCharacteristic(_dfuMode ? GNConstants.DFUTrustedAppChallenge : GNConstants.GNTrustedAppChallenge);
                    _gnSecurityCap = await gnService.DiscoverCharacteristic(_dfuMode ? GNConstants.DFUSecurityCap : GNConstants.GNSecurityCap);
                    _gnPublicKey = await gnService.DiscoverCharacteristic(_dfuMode ? GNConstants.DFUPublicKey : GNConstants.GNPublicKey);
                    _gnPasscodeRetryAttemptsLeft = await gnService.DiscoverCharacteristic(_dfuMode ? GNConstants.DFUPasscodeAttemptsLeft : GNConstants.GNPasscodeAttemptsLeft);
                    _gnCommand = await gnService.DiscoverCharacteristic(_dfuMode ? GNConstants.DFUCommand : GNConstants.GNCommand);

                    // Most of the characteristics in the notification service configured as READ/Notification
                    // But the ones in DFU are only notification. So, we need to manually listen to readable characteristics
                    if (_gnNotification != null)
                    {
                        // Outside DFU, frames come through the notification characteristic. In DFU
                        // they come through the challenge characteristic until RespondWithAuth
                        // moves the handler across after bonding.
                        if (!_dfuMode)
                        {
                            _gnNotification.OnCharacteristicChanged += Notification;
                        }
                        else if (_gnTrustedAppChallenge != null)
                        {
                            _gnTrustedAppChallenge.OnCharacteristicChanged += Notification;
                        }
                        else
                        {
                            throw new BLEDeviceException(device, "gnTrustedAppChallenge is null");
                        }
                    }
                    else
                    {
                        logger.Trace("Missing Notification Characteristics");
                    }
                    // The public key is mandatory here, whereas a missing notification
                    // characteristic is only logged.
                    if (_gnPublicKey == null)
                    {
                        throw new BLEDeviceException(device, "We didn't get the gnPublicKey");
                    }

                    // Set inside the loop, so it stays false only when DiscoverServices returned
                    // no service, which the check below turns into an exception.
                    _fullCharacteristicsDiscovered = true;
                }
                if (!_fullCharacteristicsDiscovered)
                {
                    throw new BLEDeviceException(device, "Could not resolve characteristics for the BLE command Gatt Service");
                }
                await DiscoverFitProtocolConfigCharacteristic();
                await DiscoverFirmwareCharacteristic();
            }
        }

        /// <summary>
        /// Leaves _fitProtocolConfig null when the service or characteristic is absent.
        /// MicSecurityConfiguration receives it either way.
        /// </summary>
        private async Task DiscoverFitProtocolConfigCharacteristic()
        {
            var gnFITService = await device.DiscoverService(GNConstants.FITService);

            if (gnFITService != null)
            {
                _fitProtocolConfig = await gnFITService.DiscoverCharacteristic(GNConstants.FitProtocolConfig);

                if (_fitProtocolConfig == null)
                {
                    logger.Trace("We didn't get the FitProtocolConfig");
                }
            }
            else
            {
                logger.Trace("HI does not expose FitService");
            }
        }

        /// <summary>
        /// Uses the first device information service found; a null result is only logged and is
        /// passed on to MicSecurityConfiguration.
        /// </summary>
        private async Task DiscoverFirmwareCharacteristic()
        {
            var deviceInformationService = (await device.DiscoverServices(new List<Guid> { GNConstants.DeviceInformation })).FirstOrDefault();

            if (deviceInformationService != null)
            {
                _firmwareRevisionCharacteristic = await deviceInformationService.DiscoverCharacteristic(GNConstants.FirmwareRevision);

                if (_firmwareRevisionCharacteristic == null)
                {
                    logger.Trace("We didn't get the firmwareRevision");
                }
            }
            else
            {
                logger.Trace("HI does not expose deviceInformationService");
            }
        }

        /// <summary>
        /// Reads the version characteristic, writes a fixed 5-byte request to the security
        /// capability characteristic and reads it back. Bytes 0–1 give the version, bytes 2–3 the
        /// app key index, and the low two bits of byte 4 the bond method. Example: byte 4 equal to
        /// 0x06 masks to 2 and selects Passcode.
        /// </summary>
        private async Task ReadTrustConnectionParameters()
        {
            byte[] request = new byte[] { 4, 0, 0, 0, 0 };

            await _gnVersion.Read(); //Not in use yet
            logger.Trace("Asking for security capabilities");

            //Updated capabilities
            await _gnSecurityCap.Write(request, false);
            // The capability data is parsed only after this read, so the values reflect the reply
            // to the request just written.
            await _gnSecurityCap.Read();

            logger.Trace("Got security capabilities {0}", new LogArgumentDeferred(() => { return BitConverter.ToString(_gnSecurityCap.Data); }));
            // Parse capability
            _version = BitConverter.ToUInt16(_gnSecurityCap.Data, 0);
            _appKeyIndex = BitConverter.ToUInt16(_gnSecurityCap.Data, 2);

            switch (_gnSecurityCap.Data[4] & 0x03)
            {
                case SecurityCapabilityAppDirect:
                    TrustedBondMethod = HIPlatformTrustedBondMethod.Boot;
                    break;

                case SecurityCapabilityPasscode:
                    TrustedBondMethod = HIPlatformTrustedBondMethod.Passcode;
                    break;

                case SecurityCapabilityDFU:
                    TrustedBondMethod = HIPlatformTrustedBondMethod.DFU;
                    break;

                default:
                    TrustedBondMethod = HIPlatformTrustedBondMethod.None;
                    break;
            }

            // Built after the capability parse from the firmware and FIT characteristics, either
            // of which may be null, and initialized before InitializePlatform returns.
            _micSecurityConfiguration = new MicSecurityConfiguration(this, _firmwareRevisionCharacteristic, _fitProtocolConfig);
            await _micSecurityConfiguration.InitializeAsync();
        }

        /// <summary>
        /// Returns 5 when the characteristic is absent; otherwise it reads it and returns byte 0.
        /// </summary>
        public override async Task<uint> GetPasscodeAttemptsLeft()
        {
            uint attemptsLeft = 5;

            if (_gnPasscodeRetryAttemptsLeft != null)
            {
                await _gnPasscodeRetryAttemptsLeft.Read();
                attemptsLeft = _gnPasscodeRetryAttemptsLeft.Data[0];
            }
            return attemptsLeft;
        }

        /// <summary>
        /// Finds the battery characteristic once, with the last matching service winning. Byte 0
        /// equal to 1 means Critical, 5 means Low, and any other value, or a missing
        /// characteristic, gives Normal.
        /// </summary>
        public override async Task<HIPlatformBatteryLevel> GetBatteryLevel()
        {
            if (_gnBatteryLevel == null)
            {
                var services = await device.DiscoverServices(new List<Guid> { GNConstants.LeaService });
                foreach (var service in services)
                {
                    _gnBatteryLevel = await service.DiscoverCharacteristic(GNConstants.GNBatteryLevel);
                }
            }

            if (_gnBatteryLevel != null)
            {
                await _gnBatteryLevel.Read();
                switch (_gnBatteryLevel.Data[0])
                {
                    case 1:
                        return HIPlatformBatteryLevel.Critical;

                    case 5:
                        return HIPlatformBatteryLevel.Low;

                    default:
                        return HIPlatformBatteryLevel.Normal;
                }
            }
            return HIPlatformBatteryLevel.Normal;
        }

        /// <summary>
        /// Arms the single bond wait, writes the auth blob to the challenge characteristic and
        /// blocks for up to 60 seconds on a pool thread. It then reads the reply from the challenge
        /// characteristic in DFU or from the notification characteristic otherwise. The reply is an
        /// optional type byte, a status byte checked by AuthException, then ciphertext whose
        /// plaintext after byte 0 must equal EncryptionResponse.
        /// </summary>
        private async Task<byte[]> RespondWithAuth(byte[] auth)
        {
            var responseBack = _dfuMode ? _gnTrustedAppChallenge : _gnNotification;

            var wait = _trustedBondNotificationHandle;
            // InProcess makes Notification send the next frame to this wait. Resetting before the
            // write means a reply that lands before WaitOne still leaves the event set.
            wait.InProcess = true;
            wait.Handle.Reset();
            wait.Success = false;
            await _gnTrustedAppChallenge.Write(auth, false);
            await Task.Run(() =>
            {
                // On a timeout Success stays false, which ends in AuthNotAcceptedException below.
                wait.Handle.WaitOne(60000);
            });
            // Index of the status byte: 0 in DFU, 1 otherwise. Example: outside DFU, an 18-byte
            // reply has status at index 1 and 16 ciphertext bytes from index 2.
            int offset = _dfuMode ? 0 : 1;
            if (wait.Disconnected)
            {
                logger.Trace("{0} RespondWithAuth disconnected", device.UUID);
                throw new BLEDeviceDisconnectedException(device);
            }
            else if (wait.Success && responseBack.Data.Length >= 2)
            {
                logger.Trace("{0} RespondWithAuth ThrowAuthExceptionOnCode code: {1}", device.UUID, responseBack.Data[offset]);
                AuthException.ThrowAuthExceptionOnCode(device, responseBack.Data[offset]);
                byte[] msg = new byte[responseBack.Data.Length - (offset + 1)];
                Array.Copy(responseBack.Data, offset + 1, msg, 0, responseBack.Data.Length - (offset + 1));
                var plain = encoder.Decrypt(msg);
                // Plaintext byte 0 is left out of the comparison and returned to callers;
                // FinalizeTrustedBondUsingBootAsync reads it as the shared app index.
                var result = System.Text.Encoding.UTF8.GetString(plain, 1, plain.Length - 1);
                if (EncryptionResponse.Equals(result))
                {
                    // Once a DFU bond succeeds, frames are taken from the DFU notify
                    // characteristic instead of the challenge characteristic.
                    if(_dfuMode)
                    {
                            _gnTrustedAppChallenge.OnCharacteristicChanged -= Notification;
                            _gnNotification.OnCharacteristicChanged += Notification;
                    }
                    return plain;
                }
                else
                {
                    throw new DecryptErrorException(device);
                }
            }
            else
            { //Fail
                logger.Trace("{0} RespondWithAuth AuthException", device.UUID);
                throw new AuthNotAcceptedException(device);
            }
        }

        /// <summary>
        /// Takes the last 6 bytes of the challenge.
        /// </summary>
        private byte[] GetBluetoothAddress(byte[] challenge)
        {
            byte[] data = new byte[6];
            Array.Copy(challenge, challenge.Length - data.Length, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Takes the first 20 bytes of the challenge; GetChallenge waits for at least 20. Example:
        /// a 36-byte challenge gives HIID bytes 0–19 and an address from bytes 30–35.
        /// </summary>
        private byte[] GetHIID(byte[] challenge)
        {
            byte[] data = new byte[20];
            Array.Copy(challenge, 0, data, 0, 20);
            return data;
        }

        /// <summary>
        /// Creates the address, HIID and discovery properties on first use, keyed by type full name
        /// with an empty Guid. The address and HIID values are then rewritten from each new
        /// challenge.
        /// </summary>
        private void UpdatePropertiesFromChallenge(byte[] challenge)
        {
            if (!properties.TryGetValue(typeof(DeviceBTAddress).FullName, out IHIProperty prop))
            {
                DeviceBTAddress addressProperty = new DeviceBTAddress();
                addressProperty.Initialize(this, "Bluetooth Address", new Guid());
                properties.Add(typeof(DeviceBTAddress).FullName, addressProperty);
                prop = addressProperty;
            }
            if (!properties.TryGetValue(typeof(DeviceHIID).FullName, out IHIProperty prop2))
            {
                DeviceHIID hiidProperty = new DeviceHIID();
                hiidProperty.Initialize(this, "HIID", new Guid());
                properties.Add(typeof(DeviceHIID).FullName, hiidProperty);
                prop2 = hiidProperty;
            }
            if (!properties.TryGetValue(typeof(DiscoverProperties).FullName, out IHIProperty prop3))
            {
                _deviceDiscovery = new DiscoverProperties();
                _deviceDiscovery.Initialize(this, "DeviceDiscovery", new Guid());
                properties.Add(typeof(DiscoverProperties).FullName, _deviceDiscovery);
            }
            (prop as DeviceBTAddress).Data = GetBluetoothAddress(challenge);
            (prop2 as DeviceHIID).Data = GetHIID(challenge);
        }

        /// <summary>
        /// The indexer replaces any earlier entry, so repeated bonds register the current
        /// configuration without a duplicate-key error.
        /// </summary>
        private void UpdateMicProperty()
        {
            properties[typeof(MicSecurityConfiguration).FullName] = _micSecurityConfiguration;
        }

        /// <summary>
        /// Reads again until Data holds at least minSize bytes. A BLEDeviceException waits 1.5
        /// seconds before retrying, a disconnect is rethrown to the caller, and a read that
        /// succeeds with too little data is retried at once.
        /// </summary>
        private async Task<byte[]> UpdateCharacteristics(IBLECharacteristics characteristic, int minSize = 1)
        {
            while (true)
            {
                try
                {
                    await characteristic.Read();
                    if (characteristic.Data != null && characteristic.Data.Length >= minSize)
                    {
                        break;
                    }
                }
                catch (BLEDeviceDisconnectedException e)
                {
                    throw e;
                }
                catch (BLEDeviceException)
                {
                    await _waitHandle.Delay(1500);
                }
            }
            return characteristic.Data;
        }

        /// <summary>
        /// Discovery runs first so that _gnPublicKey belongs to the current connection.
        /// </summary>
        private async Task GetPublicKey()
        {
            await DiscoverGNCharacteristics();
            await UpdateCharacteristics(_gnPublicKey, 1);
        }

        /// <summary>
        /// Spaces challenge reads. If the last one was under 7 seconds ago it delays by the elapsed
        /// time: a read 3.2 seconds ago leads to a 3200 ms wait. It then records the time and reads
        /// until at least 20 bytes are present.
        /// </summary>
        private async Task<byte[]> GetChallenge()
        {
            await DiscoverGNCharacteristics();
            if (_lastChallenge != new DateTime())
            {
                var now = DateTime.Now;
                var diff = now.Subtract(_lastChallenge);
                if (diff.TotalSeconds < 7)
                {
                    await _waitHandle.Delay((int)diff.TotalMilliseconds);
                }
            }
            _lastChallenge = DateTime.Now;
            return await UpdateCharacteristics(_gnTrustedAppChallenge, 20);
        }

        /// <summary>
        /// Boot bond: builds the AES encoder, reads the public key and challenge, and derives keys
        /// and an auth blob. A HIWaitsForRebootException from the device captures the shared
        /// secret. The code then waits for the device to disconnect and lets the retry policy
        /// reconnect and finalize with that secret, which yields the shared app index.
        /// </summary>
        public override async Task<TrustedBondInformation> CreateTrustedBondUsingBoot(CancellationToken cancellationToken)
        {
            if (_inTrustedBondCreation)
            {
                throw new BLEDeviceException(device, "Trusted bond already in progress");
            }

            if (TrustedBondMethod != HIPlatformTrustedBondMethod.Boot)
            {
                throw new WrongTrustedBondMethodException(device);
            }

            try
            {
                _inTrustedBondCreation = true;

                State = HIPlatformConnectionState.StartingTrustedBond;

                P6TrustKeyHandler trustKeyHandler = new P6TrustKeyHandler(_version, _appKeyIndex);

                encoder = new AESDeEncoder(_baseKey, _micSecurityConfiguration.MicEnabled()) { DebugHook = DebugHook };

                await GetPublicKey();
                await GetChallenge();
                UpdatePropertiesFromChallenge(_gnTrustedAppChallenge.Data); // Update with BT and HIID
                trustKeyHandler.UpdateChallenge(_gnTrustedAppChallenge.Data, encoder);
                trustKeyHandler.SetHIPublicKey(_gnPublicKey.Data);
                trustKeyHandler.GenerateKeys(encoder);
                TrustedBondInformation trustedBondInformation = new TrustedBondInformation();
                try
                {

                    // MIC-enabled devices receive the MIC error code value as GenerateAuth's
                    // command argument, others the accepted-response value.
                    var gnCommand = _micSecurityConfiguration.MicEnabled() ? GnNotifyMicErrorCode : GnNotifyResponseAccepted;
                    await RespondWithAuth(trustKeyHandler.GenerateAuth(encoder, gnCommand, 0));
                }
                catch (HIWaitsForRebootException)
                {
                    // SharedAppSecret is assigned only on this exception path; if RespondWithAuth
                    // returns normally it is not set here.
                    TrustedBondStarted = DateTime.Now;
                    State = HIPlatformConnectionState.WaitingForBoot;
                    trustedBondInformation.SharedAppSecret = trustKeyHandler.SharedAppKey;
                }
                // Waits up to two minutes for the link to drop; a timeout resets the state and
                // throws TrustedBondTimeoutException.
                await WaitForHiDisconnectAsync(cancellationToken);
                var retryPloicy = new CyveZo.App.HI.RetryPolicies.WaitForBootRetryPolicy(cancellationToken, trustedBondInformation.SharedAppSecret);
                // The policy receives the disconnect waiter and the finalizer along with the saved
                // secret, and its result becomes the shared app index.
                byte index = await retryPloicy.Run(WaitForHiDisconnectAsync, FinalizeTrustedBondUsingBootAsync);

                trustedBondInformation.SharedAppIndex = index;
                // Cleared before re-initializing so Notification and Disconnect treat the link as
                // normal again; the finally block clears it on every failure path as well.
                _inTrustedBondCreation = false;
                await base.ReInitializeAfterReconnect();
                State = HIPlatformConnectionState.TrustedConnected;
                UpdateMicProperty();
                return _bondInformation = trustedBondInformation;
            }
            finally
            {
                _inTrustedBondCreation = false;
            }
        }

        /// <summary>
        /// Runs after the device comes back. It waits for the connection and rediscovers, since
        /// Disconnected cleared the discovery flag, then reads a challenge of at least 36 bytes. It
        /// derives keys from the saved shared secret and authenticates with the non-session connect
        /// type. Byte 0 of the reply plaintext is returned as the index.
        /// </summary>
        private async Task<byte> FinalizeTrustedBondUsingBootAsync(byte[] sharedSecret, CancellationToken token)
        {
            await WaitForConnect(token);

            await DiscoverGNCharacteristics();
            await UpdateCharacteristics(_gnTrustedAppChallenge, 36);

            encoder = new AESDeEncoder(_baseKey, _micSecurityConfiguration.MicEnabled()) { DebugHook = DebugHook };
            P6TrustKeyHandler trustKeyHandler = new P6TrustKeyHandler(_version, _appKeyIndex);
            trustKeyHandler.UpdateChallenge(_gnTrustedAppChallenge.Data, encoder);
            trustKeyHandler.SetSharedAppKey(sharedSecret);
            trustKeyHandler.GenerateKeys(encoder);

            byte[] response = await RespondWithAuth(trustKeyHandler.GenerateAuth(encoder, GetConnectType(false), 0));
            logger.Trace("Received sharedAppIndex value = {0}", response[0]);
            return response[0];
        }

        public override bool InTrustedBondCreation => _inTrustedBondCreation;

        /// <summary>
        /// DFU bond: the same key setup as the boot bond, but the command argument is 5. Success
        /// sets TrustedConnected before the base re-initializes, and no bond information is
        /// returned.
        /// </summary>
        public override async Task CreateTrustedBondForDFU()
        {
            if (TrustedBondMethod != HIPlatformTrustedBondMethod.DFU)
            {
                throw new WrongTrustedBondMethodException(device);
            }

            try
            {
                _inTrustedBondCreation = true;
                State = HIPlatformConnectionState.StartingTrustedBond;
                P6TrustKeyHandler trustKeyHandler = new P6TrustKeyHandler(_version, _appKeyIndex);
                encoder = new AESDeEncoder(_baseKey, _micSecurityConfiguration.MicEnabled()) { DebugHook = DebugHook };
                await GetPublicKey();
                await GetChallenge();
                UpdatePropertiesFromChallenge(_gnTrustedAppChallenge.Data); // Update with BT and HIID
                trustKeyHandler.UpdateChallenge(_gnTrustedAppChallenge.Data, encoder);
                trustKeyHandler.SetHIPublicKey(_gnPublicKey.Data);
                trustKeyHandler.GenerateKeys(encoder);
                State = HIPlatformConnectionState.WaitingForDFUBond;
                await RespondWithAuth(trustKeyHandler.GenerateAuth(encoder, 5, 0));
                State = HIPlatformConnectionState.TrustedConnected;
                await base.ReInitializeAfterReconnect();
            }
            finally
            {
                _inTrustedBondCreation = false;
            }
        }

        /// <summary>
        /// Passcode bond: the passcode is combined with the HIID from the challenge, and the
        /// command argument is 11 with MIC or 3 without. The reply plaintext and the key handler
        /// together form the returned TrustedBondInformation.
        /// </summary>
        public override async Task<TrustedBondInformation> CreateTrustedBondUsingPasscode(string passcode)
        {
            if (TrustedBondMethod != HIPlatformTrustedBondMethod.Passcode)
            {
                throw new WrongTrustedBondMethodException(device);
            }

            try
            {
                _inTrustedBondCreation = true;

                State = HIPlatformConnectionState.StartingTrustedBond;

                P6TrustKeyHandler trustKeyHandler = new P6TrustKeyHandler(_version, _appKeyIndex);

                encoder = new AESDeEncoder(_baseKey, _micSecurityConfiguration.MicEnabled()) { DebugHook = DebugHook };
                await GetPublicKey();
                await GetChallenge();
                UpdatePropertiesFromChallenge(_gnTrustedAppChallenge.Data); // Update with BT and HIID
                trustKeyHandler.UpdateChallenge(_gnTrustedAppChallenge.Data, encoder);
                trustKeyHandler.SetPasscode(GetHIID(_gnTrustedAppChallenge.Data), passcode);
                trustKeyHandler.SetHIPublicKey(_gnPublicKey.Data);
                trustKeyHandler.GenerateKeys(encoder);
                State = HIPlatformConnectionState.WaitingForPasscode;
                byte gnCommand = _micSecurityConfiguration.MicEnabled() ? (byte)11 : (byte)3;
                var returnValue = await RespondWithAuth(trustKeyHandler.GenerateAuth(encoder, gnCommand, 0));
                State = HIPlatformConnectionState.TrustedConnected;
                await base.ReInitializeAfterReconnect();
                _bondInformation = new TrustedBondInformation(returnValue, trustKeyHandler);
                return _bondInformation;
            }
            finally
            {
                _inTrustedBondCreation = false;
            }
        }

        /// <summary>
        /// Reconnects with a stored bond. It reads no public key; keys come from the stored shared
        /// secret, and auth uses the session connect type and the stored index. The MIC property is
        /// registered before auth, and outside DFU the notification vector is force-written once
        /// bonded.
        /// </summary>
        public override async Task EstablishTrustedBond(TrustedBondInformation information)
        {
            State = HIPlatformConnectionState.StartingTrustedBond;
            // The AES encoder is in place before any frame is decrypted, and a failure part-way
            // leaves State at StartingTrustedBond.
            encoder = new AESDeEncoder(_baseKey, _micSecurityConfiguration.MicEnabled()) { DebugHook = DebugHook };
            await DiscoverGNCharacteristics();
            var challenge = await GetChallenge();
            UpdatePropertiesFromChallenge(challenge);
            P6TrustKeyHandler trustKeyHandler = new P6TrustKeyHandler(_version, _appKeyIndex);
            trustKeyHandler.UpdateChallenge(_gnTrustedAppChallenge.Data, encoder);
            trustKeyHandler.SetSharedAppKey(information.SharedAppSecret);
            trustKeyHandler.GenerateKeys(encoder);
            UpdateMicProperty();
            await RespondWithAuth(trustKeyHandler.GenerateAuth(encoder, GetConnectType(true), information.SharedAppIndex));
            await base.ReInitializeAfterReconnect();
            _bondInformation = information;
            State = HIPlatformConnectionState.TrustedConnected;
            if (!_dfuMode)
            {
                await WriteNotificationVector(true);
            }
        }

        /// <summary>
        /// PlatformCommand and PlatformNotify are built directly. Any other name is matched against
        /// every characteristic's RefName: handled characteristics get a property created once when
        /// Type.GetType resolves the name, and handle 0 defers to the base class.
        /// </summary>
        internal override async Task InitializeProperty(string name, bool create = true, bool force = false)
        {
            IHIProperty property = null;
            if (typeof(PlatformCommand).FullName.Equals(name))
            {
                property = new PlatformCommand();
            }
            if (typeof(PlatformNotify).FullName.Equals(name))
            {
                property = _platformNotify = new PlatformNotify();
            }

            if (property != null)
            {
                await property.Initialize(this, name, new Guid());
                properties.Add(name, property);
            }
            else
            {
                foreach (var service in serverDescription.Services)
                {
                    foreach (var characteristic in service.Characteristics)
                    {
                        if (name.Equals(characteristic.RefName))
                        {
                            if (characteristic.Handle > 0)
                            {
                                var type = Type.GetType(characteristic.RefName);
                                if (type != null && !properties.TryGetValue(characteristic.RefName, out property))
                                {
                                    var ch = serverDescription.LookupCharacteristicsByUUID(new Guid(characteristic.UUID));
                                    property = CreateProperty(ch);
                                    if (property != null)
                                    {
                                        await property.Initialize(this, ch.Name, new Guid(characteristic.UUID));
                                        properties.Add(characteristic.RefName, property);
                                        // Returns after the first creation, so later
                                        // characteristics with the same RefName are not visited.
                                        return;
                                    }
                                    else
                                    {
                                        // CreateProperty returned null, so the name stays
                                        // unregistered and the search goes on.
                                        logger.Warn("Could not create property for {0}, {1}", ch.Name, ch.UUID);
                                    }
                                }
                            }
                            else
                            {
                                await base.InitializeProperty(name, create, force);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Success here means the link dropped. If the two-minute delay completes, the state
        /// returns to NotTrustedConnected and a timeout is thrown. A BLEDeviceDisconnectedException
        /// from the interrupted delay is the expected outcome, after which cancellation is checked.
        /// </summary>
        private async Task WaitForHiDisconnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                await Task.Run(() => _waitHandle.Delay((int)TimeOutForCreatingTrustedBond.TotalMilliseconds), cancellationToken);
                State = HIPlatformConnectionState.NotTrustedConnected;
                throw new TrustedBondTimeoutException(device);
            }
            catch (BLEDeviceDisconnectedException)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        internal override void Disconnected()
        {
            logger.Trace("Platform disconnected");
            // Cleared so the next DiscoverGNCharacteristics resolves characteristics afresh on the
            // new connection.
            _fullCharacteristicsDiscovered = false;
            //Very important that this is the first command executed on disconnect since Disconnected is called on both User and Device disconnect!!!!
            _waitHandle.Interrupt();
            // The queue is swapped before the old waits are released, so new requests get a fresh
            // dictionary. The old waits are marked Disconnected so WaitForResponse throws
            // BLEDeviceDisconnectedException.
            Dictionary<int, OutstandingWait> previousWaits = _waitQueue;
            _waitQueue = new Dictionary<int, OutstandingWait>();
            if (_gnNotification != null)
            {
                _gnNotification.OnCharacteristicChanged -= Notification;
            }

            foreach (var outstanding in previousWaits.Values)
            {
                outstanding.Result = null;
                outstanding.Success = false;
                outstanding.Disconnected = true;
                outstanding.Handle.Set();
            }
            var prev = _trustedBondNotificationHandle;
            var inProcess = _trustedBondNotificationHandle.InProcess;
            // The replacement keeps InProcess, so a frame after reconnect still counts as a bond
            // reply. The old instance is released with Disconnected set, which makes a
            // RespondWithAuth waiting on it throw.
            _trustedBondNotificationHandle = new TrustedBondOutstandingWait { InProcess = inProcess };
            prev.Success = false;
            prev.Disconnected = true;
            prev.Handle.Set();
            // Releases anything waiting on the connection event so it can see the new state.
            connectedEvent.Set();
            base.Disconnected();
        }

        /// <summary>
        /// Adds the bond information to the base readout.
        /// </summary>
        public override async Task<Debug.HIContent> ReadoutAllSettings()
        {
            var content = await base.ReadoutAllSettings();
            content.boundInformation = _bondInformation;
            return content;
        }

        internal override HIPlatformConnectionState InitialConnectedState => HIPlatformConnectionState.NotTrustedConnected;

        /// <summary>
        /// Rediscovers before the base re-initializes; it does nothing if discovery already ran on
        /// this connection.
        /// </summary>
        internal override async Task ReInitializeAfterReconnect()
        {
            await DiscoverGNCharacteristics();
            await base.ReInitializeAfterReconnect();
        }

        /// <summary>
        /// Batches handled properties into multi-handle read frames whose summed sizes fit the MTU
        /// minus a reserve of 3, or 7 with MIC. A property larger than that is read on its own with
        /// prop.Read, and unhandled ones go to base.Read afterwards. Example: MTU 23 without MIC
        /// gives a limit of 20; sizes 8, 8 and 6 send a frame for the first two (16 bytes) and then
        /// one for the third.
        /// </summary>
        public override async Task Read(IHIProperty[] hiProperties, HIProgressReading progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (hiProperties == null || hiProperties.Length == 0)
            {
                // An empty or null array still reports completion as 1 of 1.
                progress?.Invoke(this, 1, 1);
                return;
            }

            int total = hiProperties.Length;
            int completed = 0;

            // a list to build-up properties to pass into baseclass'read
            List<IHIProperty> nonGnIHrops = new List<IHIProperty>();

            // list of handles to read in a one single fat read
            List<byte> handles = new List<byte>();

            // current size of '$ handles' (IHropsize)
            int size = 0;
            // Space left for values in one reply: the MTU minus 3, or minus 7 when MIC is on.
            int reservedBytes = _micSecurityConfiguration.MicEnabled() ? 7 : 3;

            // The list holds the command byte at index 0, so the number of handles is Count minus
            // 1; WriteReadHandles puts it back after each send.
            handles.Add(GnCommandReadHandles);
            foreach (IHIProperty prop in hiProperties)
            {
                if (prop == null)
                {
                    continue;
                }

                var c = serverDescription.LookupCharacteristicsByUUID(prop.UUID);
                logger.Trace("{0} {1}", c.Name, c.Size);
                int handle = c.Handle;
                if (IsHandleControlled(c))
                {
                    // the traffic processing logic

                    // is the property  protected and is a secure connection not established?
                    if (c.TrustedBondRequired && State != HIPlatformConnectionState.TrustedConnected)
                    {
                        // well cancel, if a trusted bond has not been established
                        throw new NoTrustedBondException(device);
                    }

                    // Too large for a batched reply, so it is read by itself through the property.
                    if (c.Size > (device.MTU - reservedBytes))
                    {
                        // Long read, req a larger response and assume mtu is enuff for the response header
                        // --> read large property separately
                        logger.Trace("Long read");
                        await prop.Read();

                        // the long read is a read done and it is read by HROP - thus we update our progress
                        completed++;
                        progress?.Invoke(this, completed, total);
                    }
                    else
                    {
                        // '$handles' length <= device.MTU

                        if (c.Size + size > (device.MTU - reservedBytes))
                        {
                            // wait out response messages - asynchroninously
                            // --> if $handles is larger than the predefined MTU half- and long properties are handled
                            // it updates $completed - esp. in order to estimate a valid progress-percentage

                            // read-out-request for '$handles'
                            completed = completed + handles.Count - 1; // no a priori knowledge if  '$completed+' is correct

                            // Sends the batch collected so far before this property would overflow
                            // it.
                            await WriteReadHandles(handles, cancellationToken);
                            progress?.Invoke(this, completed, total);

                            // Zeroed before this property's size is added, so it starts the next
                            // batch.
                            size = 0;
                        }

                        // and continue until MTU is reached
                        size += c.Size;

                        // add handles for the next read-out-request
                        handles.Add((byte)handle);

                    }

                }
                else
                {
                    // add all the not GN handles to a list for the remaining read
                    nonGnIHrops.Add(prop);
                }
            }

            // read-out the remaining entries from $handles
            completed += handles.Count - 1; // '$completed+' is still an estimate
            // Sends the final batch; WriteReadHandles sends nothing when only the command byte
            // remains.
            await WriteReadHandles(handles, cancellationToken);
            progress?.Invoke(this, completed, total);


            // Call the baseclass implementation for remaining properties
            if (nonGnIHrops.Count != 0)
            {
                await base.Read(nonGnIHrops.ToArray(),
                                (p, _criResHandleCount, _criResHandleMax) => // '$cri' res. complete read-handles count: '$criResHandleCount' & max count: '$criResHandleMax'
                                {
                                    // Adds the base class's completed count to this method's own
                                    // count so the progress total covers both paths.
                                    completed += _criResHandleCount;
                                    progress?.Invoke(this, completed, total);
                                },
                                cancellationToken);
            }
        }

        /// <summary>
        /// Arms a wait for each handle before sending, so replies that arrive during the write are
        /// kept. It then sends the command byte and all handles as one encrypted frame and waits
        /// for the write and every reply. A failed or disconnected handle surfaces through WhenAll.
        /// </summary>
        private async Task WriteReadHandles(List<byte> handles, CancellationToken token)
        {
            if (handles.Count > 1)
            {
                for (int i = 1; i < handles.Count; ++i)
                {
                    // create wait-handles
                    if (!_waitQueue.TryGetValue((int)handles[i], out OutstandingWait wait))
                    {
                        // Handles are keyed as int here and in every other use, so entries match
                        // those made by GetData.
                        _waitQueue.Add(handles[i], wait = new OutstandingWait());
                    }

                    // Reset so a value set by an earlier read does not count as this batch's
                    // reply.
                    wait.Handle.Reset();

                    var c = serverDescription.LookupCharacteristicsByHandle(handles[i]);
                    logger.Trace("LookupCharacteristicsByHandle ------> Name: {0}, Size: {1}", c.Name, c.Size);
                }

                Task[] taskArray = new Task[handles.Count];

                // Slot 0 holds the write task and slots 1 onward the response waits, matching the
                // positions in the handle list.
                taskArray[0] = _gnCommand.Write(new DataToWrite(() => // send a read-command starting with '$handles[0]' to read
                {
                    byte[] data = handles.ToArray();
                    logger.Trace("{0} WriteReadHandles Values {1} ------>", Device.UUID, new LogArgumentDeferred(() => { return BitConverter.ToString(data); }));
                    return encoder.Encrypt(data);
                }), false);

                // abort if the "GN" Task is cancelled
                token.ThrowIfCancellationRequested();

                // create wait-command-tasks (tasks, which awaits read-out responses)
                for (int i = 1; i < handles.Count; ++i)
                {
                    // in the loop: create a task for each handle
                    taskArray[i] = WaitForResponse(handles[i]);
                }

                // wait for command and command-responses (read data)
                await Task.WhenAll(taskArray);

                // abort if the "GN" Task is cancelled
                token.ThrowIfCancellationRequested();

                // Cancellation is checked once after the write is issued and once after all
                // replies; an in-flight write or wait is not interrupted by the token.
                logger.Trace("<------ {0} WriteReadHandles Values Done", Device.UUID);
            }

            // clean-up at read-all
            handles.Clear();
            // Reached only when no exception occurred; the list is left holding just the command
            // byte for the next batch.
            handles.Add(GnCommandReadHandles);
        }

        /// <summary>
        /// Blocks a pool thread for up to 5 seconds. The outcome depends only on Success after
        /// WaitOne returns, whether it was signalled or timed out. A handle with no queued wait
        /// returns at once.
        /// </summary>
        private async Task WaitForResponse(byte handle)
        {
            if (_waitQueue.TryGetValue(handle, out OutstandingWait wait))
            {
                await Task.Run(() =>
                {
                    return wait.Handle.WaitOne(5000);
                });
                if (!wait.Success)
                {
                    if (wait.Disconnected)
                    {
                        throw new BLEDeviceDisconnectedException(device);
                    }
                    // A status stored by HandleErrorCode becomes the HIPlatformException code.
                    throw new HIPlatformException(device, wait.ErrorCode);
                }
            }
        }

        /// <summary>
        /// Holds back vector writes while the base registers listeners, then compares the vector
        /// before and after and writes it once if it changed. The finally block runs this write
        /// even when the base throws.
        /// </summary>
        public override async Task AddChangeListeners(IHIProperty[] hiProperties, PropertyChanged changeListeners)
        {
            _skipWriteNotificationVector = true;
            BitVector prevNotificationVector = new BitVector(_notificationVector);
            try
            {
                await base.AddChangeListeners(hiProperties, changeListeners);
            }
            finally
            {
                _skipWriteNotificationVector = false;
                if (!prevNotificationVector.Equals(_notificationVector))
                {
                    await WriteNotificationVector();
                }
            }
        }

        /// <summary>
        /// Chooses GenerateAuth's command argument from MIC and the session flag: with MIC, 12 for
        /// a session and 10 otherwise; without MIC, 4 and 2. EstablishTrustedBond passes true and
        /// FinalizeTrustedBondUsingBootAsync passes false.
        /// </summary>
        private byte GetConnectType(bool isSession)
        {
            if (_micSecurityConfiguration.MicEnabled())
            {
                return isSession ? (byte)12 : (byte)10;
            }

            return isSession ? (byte)4 : (byte)2;
        }
    }
}

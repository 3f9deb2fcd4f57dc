/*
 * Runs a BLE device through one command characteristic and one notification characteristic. Each
 * command is a plaintext opcode byte plus arguments; the current encoder encrypts it and it is
 * written to _gnCommand. Notifications carry a type byte, and the bytes after it are decrypted and
 * dispatched by Notification. Reads and writes of characteristics that have a handle use this
 * channel, and a per-handle OutstandingWait in _waitQueue links each request to the notification
 * that completes it. Trusted bonds are built from the public key and challenge characteristics
 * with P6TrustKeyHandler. InitializePlatform must run before any other call.
 */
using Common.Logging;
using BLE.Content;
using BLE.GATT;
using BLE.HI.GN;
using BLE.HI.RetryPolicies;
using CyveZo.XPlatform.Security;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Nito.AsyncEx;
using BLE.HI.Direct;

namespace BLE.HI
{
    /// <summary>
    /// Also implements IHIPlatformCrypto, so callers can encrypt and decrypt with the current
    /// bond's encoder, but only while the state is TrustedConnected.
    /// </summary>
    internal class HandleBasedPlatform : CharacteristicsBasedPlatform, IHIPlatformCrypto
    {
        /// <summary>
        /// RespondWithAuth decrypts the bond reply and compares its bytes from index 1 onward with
        /// this text; any mismatch throws DecryptErrorException.
        /// </summary>
        private const string EncryptionResponse = "HI says hi";

        /// <summary>
        /// First byte of every plaintext command written to _gnCommand.
        /// </summary>
        private const byte GnCommandSetNotify = 1;

        private const byte GnCommandGetNotify = 2;

        /// <summary>
        /// Opcodes 3 to 6 lead the commands sent from this class. WriteHandle is followed by one
        /// handle byte and the data. ReadHandles is followed by a list of handle bytes. ReadBlob is
        /// followed by a handle byte and a two-byte offset. Discover is sent alone.
        /// </summary>
        private const byte GnCommandWriteHandle = 3;

        private const byte GnCommandReadHandles = 4;

        private const byte GnCommandReadBlob = 5;

        private const byte GnCommandDiscover = 6;

        /// <summary>
        /// Type codes 1 to 9 arrive in the first, unencrypted byte of each notification outside DFU
        /// mode; Notification switches on them after decrypting the remaining bytes.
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

        private static readonly ILogger logger;

        /// <summary>
        /// WaitForHiDisconnectAsync waits this long for the device to drop the link during a boot
        /// bond before it reports a timeout.
        /// </summary>
        private static readonly TimeSpan TimeOutForCreatingTrustedBond;

        /// <summary>
        /// Values 1 to 3 are matched against the low two bits of byte 4 of the security capability
        /// data in ReadTrustConnectionParameters, which turns them into the TrustedBondMethod.
        /// </summary>
        private const int SecurityCapabilityAppDirect = 1;

        private const int SecurityCapabilityPasscode = 2;

        private const int SecurityCapabilityDFU = 3;

        /// <summary>
        /// DiscoverGNCharacteristics fills this and the following characteristic fields. _dfuMode
        /// decides whether the DFU or the normal UUID of each one is looked up.
        /// </summary>
        private IBLECharacteristics _gnVersion;

        /// <summary>
        /// Outside DFU mode, Notification is subscribed to this characteristic at discovery. In DFU
        /// mode the subscription moves here from the challenge characteristic only after
        /// RespondWithAuth succeeds.
        /// </summary>
        private IBLECharacteristics _gnNotification;

        /// <summary>
        /// Every encrypted command (read, write, blob, discover, notify vector) is written here;
        /// replies come back as notifications, not as reads of this characteristic.
        /// </summary>
        private IBLECharacteristics _gnCommand;

        private IBLECharacteristics _gnTrustedAppChallenge;

        private IBLECharacteristics _gnSecurityCap;

        private IBLECharacteristics _gnPublicKey;

        private IBLECharacteristics _gnPasscodeRetryAttemptsLeft;

        /// <summary>
        /// Found lazily by GetBatteryLevel and never cleared by discovery or disconnect, so once
        /// found it is reused.
        /// </summary>
        private IBLECharacteristics _gnBatteryLevel;

        /// <summary>
        /// Optional; when present, its first byte seeds the message integrity check in
        /// ReadTrustConnectionParameters.
        /// </summary>
        private IBLECharacteristics _fitProtocolConfig;

        /// <summary>
        /// Created by UpdatePropertiesFromChallenge; while it is null, discover responses are
        /// decrypted but dropped.
        /// </summary>
        private DiscoverProperties _deviceDiscovery;

        /// <summary>
        /// _version and _appKeyIndex come from the first four bytes of the security capability data
        /// and are passed to every P6TrustKeyHandler.
        /// </summary>
        private ushort _version;

        private ushort _appKeyIndex;

        /// <summary>
        /// Signalled by Notification when a bond reply arrives; Disconnected swaps in a fresh
        /// instance after waking the old one as disconnected.
        /// </summary>
        private TrustedBondOutstandingWait _trustedBondNotificationHandle;

        /// <summary>
        /// Interruptible delay bound to the device; Disconnected calls Interrupt so pending retries
        /// and the boot wait stop early.
        /// </summary>
        private DelayWait _waitHandle;

        /// <summary>
        /// When set, receives every decrypted notification with its type byte put back in front.
        /// </summary>
        private PlatformNotify _platformNotify;

        /// <summary>
        /// The default DateTime value means no challenge has been read yet, so GetChallenge skips
        /// its spacing delay.
        /// </summary>
        private DateTime _lastChallenge;

        /// <summary>
        /// While true, notifications are treated as bond replies, and Disconnect keeps the AES
        /// encoder so the boot bond can finish after a reboot.
        /// </summary>
        private bool _inTrustedBondCreation;

        /// <summary>
        /// Only one blob read can run at a time: GetData sets the characteristic and clears
        /// _blobResponse, and HandleBlobReadOut appends chunks until the read is complete.
        /// </summary>
        private GATTCharacteristic _onGoingBlobRequest;

        private MemoryStream _blobResponse;

        /// <summary>
        /// Makes DiscoverGNCharacteristics a no-op until Disconnected clears it for the next
        /// connection.
        /// </summary>
        private bool _fullCharacteristicsDiscovered;

        /// <summary>
        /// Set by DisablePlatform and consumed by ResumePlatform. Non-null means a saved vector is
        /// waiting to be restored.
        /// </summary>
        private BitVector _previousNotificationVector;

        private TrustedBondInformation _bondInformation;

        /// <summary>
        /// Null until ReadTrustConnectionParameters; GetData, Read, the bond methods and
        /// GetConnectType read MicEnabled from it, and UseMICIfPossible's setter writes to it.
        /// </summary>
        private GNMessageIntegrityCheck _gnMessageIntegrityCheck;

        private readonly bool _dfuMode;

        private readonly byte[] _baseKey;

        private readonly List<Guid> _services;

        /// <summary>
        /// 16 bytes of flags. A characteristic with handle h uses flag h-1, and
        /// WriteNotificationVector sends the bytes after the SetNotify opcode.
        /// </summary>
        private BitVector _notificationVector;

        /// <summary>
        /// Keyed by characteristic handle; entries are reused across requests and reset before each
        /// new command.
        /// </summary>
        private Dictionary<int, OutstandingWait> _waitQueue;

        /// <summary>
        /// Set by AddChangeListeners so that adding many listeners changes only the in-memory
        /// vector, which is then written once.
        /// </summary>
        private bool _skipWriteNotificationVector;

        /// <summary>
        /// Never null; before any bond it wraps the default value of _bondInformation.
        /// </summary>
        public override TrustedBondInformation? CurrentTrustedBondInformation => new TrustedBondInformation?(_bondInformation);

        static HandleBasedPlatform()
        {
            HandleBasedPlatform.logger = global::Common.Logging.LogProvider.LogManager.GetLogger<HandleBasedPlatform>();
            HandleBasedPlatform.TimeOutForCreatingTrustedBond = TimeSpan.FromMinutes(2.0);
        }

        internal HandleBasedPlatform(bool dfuMode, byte[] baseKey, List<Guid> services)
        {
            // Starts with all notification flags cleared until listeners are added or the device
            // sends its bitfield.
            this._notificationVector = new BitVector(new byte[16]);
            this._trustedBondNotificationHandle = new TrustedBondOutstandingWait();
            this._waitQueue = new Dictionary<int, OutstandingWait>();
            this._dfuMode = dfuMode;
            this._baseKey = baseKey;
            this._services = services;
        }

        /// <summary>
        /// The order matters. Base initialisation comes first, then discovery of the command
        /// characteristics, then the reading of the version, security capabilities and MIC settings
        /// that the bond methods need.
        /// </summary>
        public override async Task InitializePlatform(IBLEDevice bleDevice, GATTServerDescription gattServerDescription)
        {
            // Created before anything that may retry or wait, because UpdateCharacteristics and
            // GetChallenge delay through it.
            this._waitHandle = new DelayWait(bleDevice);
            await base.InitializePlatform(bleDevice, gattServerDescription);
            await this.DiscoverGNCharacteristics();
            await this.ReadTrustConnectionParameters();
        }

        /// <summary>
        /// Builds a long value from ReadBlob chunks. Each chunk is appended; if the total is still
        /// short, the next ReadBlob command asks for the offset equal to the bytes received so far.
        /// Example: Size 300 with chunks of 180 and 120 bytes sends one follow-up at offset 180,
        /// then completes at 300 bytes.
        /// </summary>
        private void HandleBlobReadOut(byte[] data)
        {
            if (this._blobResponse == null)
            {
                this._blobResponse = new MemoryStream();
            }
            this._blobResponse.Write(data, 0, data.Length);
            // An empty chunk also ends the read, so a value shorter than Size still completes
            // instead of requesting forever.
            if (this._blobResponse.Length >= (long)this._onGoingBlobRequest.Size || data.Length == 0)
            {
                byte[] blob = this._blobResponse.ToArray();
                // A waiting GetData gets the whole blob as its result; the property cache and
                // listeners see the same bytes.
                if (this._waitQueue.TryGetValue(this._onGoingBlobRequest.Handle, out OutstandingWait value))
                {
                    value.Success = true;
                    value.Result = blob;
                    value.Handle.Set();
                    GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByHandle(this._onGoingBlobRequest.Handle);
                    if (gattCharacteristic != null)
                    {
                        if (this.properties.TryGetValue(gattCharacteristic.RefName, out IHIProperty property))
                        {
                            ((PlatformProperty)property).Data = blob;
                        }
                        HandleBasedPlatform.logger.Trace("{0} ReadOut {1} Value {2}", base.device.UUID, this._onGoingBlobRequest.Handle, new LogArgumentDeferred(() => BitConverter.ToString(blob)));
                    }
                }
                this.NotifyListeners(this._onGoingBlobRequest.Handle, blob);
                return;
            }
            // The offset is the byte count cast to short and split in BitConverter byte order; the
            // handle is cut to its low byte as in every command.
            byte[] offsetBytes = BitConverter.GetBytes((short)this._blobResponse.Length);
            byte[] command = new byte[] { HandleBasedPlatform.GnCommandReadBlob, (byte)(this._onGoingBlobRequest.Handle & 255), offsetBytes[0], offsetBytes[1] };
            this._gnCommand.Write(base.encoder.Encrypt(command), false);
        }

        /// <summary>
        /// Readouts use the same handle/length/payload layout as notifications but also complete
        /// pending reads.
        /// </summary>
        private void HandleReadOut(byte[] data)
        {
            this.HandleNotification(data, true);
        }

        /// <summary>
        /// Replaces the whole local vector with the bitfield the device reports, so later writes
        /// resend the device's own state plus local changes.
        /// </summary>
        private void HandleNotificationVector(byte[] data)
        {
            this._notificationVector = new BitVector(data);
        }

        public byte[] Encrypt(byte[] data)
        {
            if (base.State != HIPlatformConnectionState.TrustedConnected)
            {
                throw new NoTrustedBondException(base.device);
            }
            return base.encoder.Encrypt(data);
        }

        public byte[] Decrypt(byte[] data)
        {
            if (base.State != HIPlatformConnectionState.TrustedConnected)
            {
                throw new NoTrustedBondException(base.device);
            }
            return base.encoder.Decrypt(data);
        }

        /// <summary>
        /// Keeps the encoder's hook in step. Encoders created later in the bond methods copy
        /// DebugHook when they are built.
        /// </summary>
        public override IHIPlatformDebugHook DebugHook
        {
            get
            {
                return base.DebugHook;
            }
            set
            {
                base.DebugHook = value;
                if (base.encoder != null)
                {
                    base.encoder.DebugHook = value;
                }
            }
        }

        /// <summary>
        /// Reads entries of three bytes each: command, handle, error code. Only failed WriteHandle
        /// or ReadHandles commands with a non-zero handle that has a waiter are completed, with
        /// Success false and the code for WaitForResponse to throw.
        /// </summary>
        private void HandleErrorCode(byte[] data)
        {
            int index = 0;
            while (index < data.Length)
            {
                byte command = data[index++];
                byte handle = data[index++];
                byte errorCode = data[index++];
                if (handle > 0 && (command == HandleBasedPlatform.GnCommandWriteHandle || command == HandleBasedPlatform.GnCommandReadHandles) && this._waitQueue.TryGetValue((int)handle, out OutstandingWait value))
                {
                    value.Success = false;
                    value.ErrorCode = errorCode;
                    value.Handle.Set();
                }
            }
        }

        /// <summary>
        /// Parses repeated entries of handle byte, length byte and payload. Example: bytes 10 02 AA
        /// BB 11 01 CC give handle 16 = AA BB and handle 17 = CC. If a length runs past the array,
        /// the whole packet is logged and dropped. A single trailing byte is ignored.
        /// </summary>
        private void HandleNotification(byte[] data, bool fromRead = false)
        {
            // Ignored unless the link is trusted or the interface type is Bridge or higher.
            if (base.State != HIPlatformConnectionState.TrustedConnected && this.InterfaceType < HIInterfaceType.Bridge)
            {
                return;
            }
            List<NotificationPair> notificationPairs = new List<NotificationPair>();
            int index = 0;
            NotificationPair notificationPair = null;
            while (index < data.Length - 1)
            {
                int handle = data[index++];
                int length = data[index++];
                if (length > data.Length - index)
                {
                    HandleBasedPlatform.logger.Error("Skipping notification on {0} size {1} isn't in array {2}", handle, length, new LogArgumentDeferred(() => BitConverter.ToString(data)));
                    return;
                }
                byte[] payload = new byte[length];
                for (int i = 0; i < payload.Length; i++)
                {
                    payload[i] = data[index++];
                }
                // An entry whose handle equals the discover-last code ends up first, and entries
                // matching the error code go ahead of ordinary ones. Both kinds are still looked
                // up as handles below.
                if (handle == HandleBasedPlatform.GnNotifyDiscoverLastResponse)
                {
                    notificationPair = new NotificationPair()
                    {
                        Handle = handle,
                        Value = payload
                    };
                }
                else if (handle != HandleBasedPlatform.GnNotifyErrorCode)
                {
                    notificationPairs.Add(new NotificationPair()
                    {
                        Handle = handle,
                        Value = payload
                    });
                }
                else
                {
                    notificationPairs.Insert(0, new NotificationPair()
                    {
                        Handle = handle,
                        Value = payload
                    });
                }
            }
            if (notificationPair != null)
            {
                notificationPairs.Insert(0, notificationPair);
            }
            foreach (NotificationPair pair in notificationPairs)
            {
                GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByHandle(pair.Handle);
                // Updates the cached property before waking any waiter or listener, so code they
                // run reads the new bytes.
                if (gattCharacteristic != null && this.properties.TryGetValue(gattCharacteristic.RefName, out IHIProperty value))
                {
                    ((PlatformProperty)value).Data = pair.Value;
                }
                // Only readouts complete pending reads; plain notifications just update caches and
                // listeners.
                if (fromRead && this._waitQueue.TryGetValue(pair.Handle, out OutstandingWait outstandingWait))
                {
                    outstandingWait.Success = true;
                    outstandingWait.Result = pair.Value;
                    outstandingWait.Handle.Set();
                }
                this.NotifyListeners(pair.Handle, pair.Value);
            }
        }

        /// <summary>
        /// Each discovery record is 19 bytes: handle, size, property bits, then a 16-byte UUID in
        /// reverse order. Reversing gives the UUID in big-endian order. Guid(byte[]) expects its
        /// first three groups (4, 2 and 2 bytes) little-endian, so those groups are reversed back
        /// before the Guid is built.
        /// </summary>
        private void HandleDiscovery(byte[] data)
        {
            int index = 0;
            while (index < data.Length)
            {
                int handle = data[index++];
                byte size = data[index++];
                byte propertyBits = data[index++];
                byte[] uuidBytes = new byte[16];
                for (int i = 0; i < uuidBytes.Length; i++)
                {
                    uuidBytes[15 - i] = data[index++];
                }
                byte[] intField = new byte[4];
                byte[] shortField = new byte[2];
                Array.Copy(uuidBytes, 0, intField, 0, intField.Length);
                Array.Reverse(intField);
                Array.Copy(intField, 0, uuidBytes, 0, intField.Length);
                Array.Copy(uuidBytes, 4, shortField, 0, shortField.Length);
                Array.Reverse(shortField);
                Array.Copy(shortField, 0, uuidBytes, 4, shortField.Length);
                Array.Copy(uuidBytes, 6, shortField, 0, shortField.Length);
                Array.Reverse(shortField);
                Array.Copy(shortField, 0, uuidBytes, 6, shortField.Length);
                Guid guid = new Guid(uuidBytes);
                // Bits 0, 1 and 2 of the property byte stand for read, write and notification
                // support.
                BitVector bitVector = new BitVector(new byte[] { propertyBits }, 3, new string[] { "Read", "Write", "Notification" });
                PlatformHandleOperation platformHandleOperation = PlatformHandleOperation.Read;
                if (bitVector[0])
                {
                    platformHandleOperation |= PlatformHandleOperation.Read;
                }
                if (bitVector[1])
                {
                    platformHandleOperation |= PlatformHandleOperation.Write;
                }
                if (bitVector[2])
                {
                    platformHandleOperation |= PlatformHandleOperation.Notify;
                }
                this._deviceDiscovery.DiscoveredService(handle, guid, size, platformHandleOperation);
            }
        }

        /// <summary>
        /// Sent only when not suppressed by AddChangeListeners, and only when forced, when trusted,
        /// or when the interface is Bridge or higher. The 17-byte command is the SetNotify opcode
        /// followed by the 16 vector bytes. BLEDeviceException is swallowed, so a failed write
        /// leaves the device's notification state unchanged without any error.
        /// </summary>
        private async Task WriteNotificationVector(bool force = false)
        {
            if (!this._skipWriteNotificationVector && (force || base.State == HIPlatformConnectionState.TrustedConnected || this.InterfaceType >= HIInterfaceType.Bridge))
            {
                try
                {
                    await this._gnCommand?.Write(new DataToWrite(() => {
                        byte[] command = new byte[17];
                        command[0] = HandleBasedPlatform.GnCommandSetNotify;
                        HandleBasedPlatform.logger.Debug("...\n{0}\n", this._notificationVector);
                        this._notificationVector.CopyTo(command, 1);
                        return base.encoder.Encrypt(command);
                    }), false);
                }
                catch (BLEDeviceException)
                {
                }
            }
        }

        /// <summary>
        /// Saves the current vector only when none is saved yet, so repeated disables keep the
        /// first state. It then clears every flag and forces the write even without a trusted link.
        /// </summary>
        public override async Task DisablePlatform()
        {
            if (this._previousNotificationVector == null)
            {
                this._previousNotificationVector = new BitVector(this._notificationVector);
            }
            for (int i = 0; i < this._notificationVector.FlagCount; i++)
            {
                this._notificationVector[i] = false;
            }
            await this.WriteNotificationVector(true);
            await base.DisablePlatform();
        }

        /// <summary>
        /// Restores the saved vector in memory only and returns true. Nothing is written here; the
        /// device sees the flags on the next notification vector write.
        /// </summary>
        public override Task ResumePlatform()
        {
            if (this._previousNotificationVector == null)
            {
                HandleBasedPlatform.logger.Trace("Resume Platform - Nothing to resume");
                return Task.FromResult<bool>(false);
            }
            this._notificationVector = new BitVector(this._previousNotificationVector);
            this._previousNotificationVector = null;
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Central handler for incoming notifications. When the state is not trusted and either a
        /// bond is being created or the state is something other than NotTrustedConnected, the data
        /// counts as a bond reply. Example: StartingTrustedBond during EstablishTrustedBond wakes
        /// RespondWithAuth because InProcess is set. Any other unexpected reply in that branch
        /// disconnects the device. Trusted links, or NotTrustedConnected outside bond creation,
        /// decrypt and dispatch.
        /// </summary>
        private void Notification(IBLECharacteristics characteristics)
        {
            try
            {
                if (base.State != HIPlatformConnectionState.TrustedConnected && (this._inTrustedBondCreation || base.State != HIPlatformConnectionState.NotTrustedConnected))
                {
                    if (this._trustedBondNotificationHandle.InProcess || this._inTrustedBondCreation || this.InterfaceType == HIInterfaceType.DFU)
                    {
                        this._trustedBondNotificationHandle.InProcess = false;
                        this._trustedBondNotificationHandle.Success = true;
                        this._trustedBondNotificationHandle.Handle.Set();
                    }
                    else
                    {
                        base.device.Disconnect();
                    }
                }
                else
                {
                    byte[] data = characteristics.Data;
                    byte type = data[0];
                    // When MIC is enabled, a MIC error type throws; the catch below logs it and
                    // reconnects.
                    if (type == HandleBasedPlatform.GnNotifyMicErrorCode && this._gnMessageIntegrityCheck.MicEnabled)
                    {
                        throw new MicValidationException("HI returned MIC validation failed");
                    }
                    // Outside DFU mode byte 0 is a clear type code and only the rest is encrypted.
                    // In DFU mode the whole payload is decrypted and nothing is dispatched by
                    // type.
                    int payloadOffset = (!this._dfuMode ? 1 : 0);
                    byte[] encrypted = new byte[data.Length - payloadOffset];
                    Array.Copy(data, payloadOffset, encrypted, 0, encrypted.Length);
                    byte[] decrypted = base.encoder.Decrypt(encrypted);
                    if (this._platformNotify != null)
                    {
                        // PlatformNotify gets the decrypted bytes in the original layout. Failures
                        // there are logged and do not stop the dispatch below.
                        byte[] notifyData = new byte[decrypted.Length + payloadOffset];
                        if (!this._dfuMode)
                        {
                            notifyData[0] = type;
                        }
                        Array.Copy(decrypted, 0, notifyData, payloadOffset, decrypted.Length);
                        try
                        {
                            this._platformNotify.Data = notifyData;
                        }
                        catch (Exception exception)
                        {
                            HandleBasedPlatform.logger.Error(exception, "Error setting notification data");
                        }
                    }
                    if (!this._dfuMode)
                    {
                        switch (type)
                        {
                            // An accepted response outside bond creation means the device has
                            // started a new handshake, so the trusted connection is reported lost.
                            case HandleBasedPlatform.GnNotifyResponseAccepted:
                                {
                                    if (this._trustedBondNotificationHandle.InProcess || this._inTrustedBondCreation)
                                    {
                                        this._trustedBondNotificationHandle.InProcess = false;
                                        this._trustedBondNotificationHandle.Success = true;
                                        this._trustedBondNotificationHandle.Handle.Set();
                                    }
                                    else
                                    {
                                        base.NotifyLostTrustedConnection();
                                    }
                                    break;
                                }
                            case HandleBasedPlatform.GnNotifyNotificationBitfield:
                                {
                                    this.HandleNotificationVector(decrypted);
                                    break;
                                }
                            case HandleBasedPlatform.GnNotifyHandleReadout:
                                {
                                    this.HandleReadOut(decrypted);
                                    break;
                                }
                            case HandleBasedPlatform.GnNotifyHandleNotification:
                                {
                                    this.HandleNotification(decrypted, false);
                                    break;
                                }
                            case HandleBasedPlatform.GnNotifyHandleBlobReadout:
                                {
                                    this.HandleBlobReadOut(decrypted);
                                    break;
                                }
                            // Both discover types carry records. Only the last one calls
                            // DiscoveryEnded, which tells the discovery property the list is
                            // complete.
                            case HandleBasedPlatform.GnNotifyDiscoverResponse:
                            case HandleBasedPlatform.GnNotifyDiscoverLastResponse:
                                {
                                    if (this._deviceDiscovery != null)
                                    {
                                        this.HandleDiscovery(decrypted);
                                        if (type == HandleBasedPlatform.GnNotifyDiscoverLastResponse)
                                        {
                                            this._deviceDiscovery.DiscoveryEnded();
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            case HandleBasedPlatform.GnNotifyErrorCode:
                                {
                                    this.HandleErrorCode(decrypted);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HandleBasedPlatform.logger.Error(exception, "Error in the notification handler, {0}", exception.StackTrace);
                this.Reconnect();
            }
        }

        /// <summary>
        /// Forces a new connection; Disconnected and the base class then clear discovery and wake
        /// pending waits.
        /// </summary>
        private async Task Reconnect()
        {
            await base.device.Disconnect();
            await base.device.Connect(-1, true);
        }

        public override bool MICEnabled
        {
            get
            {
                // Reports false until ReadTrustConnectionParameters has created the MIC object.
                return this._gnMessageIntegrityCheck?.MicEnabled ?? false;
            }
        }

        /// <summary>
        /// Sends the Discover opcode alone. Results arrive later as discover notifications that
        /// feed _deviceDiscovery.
        /// </summary>
        internal async void Discover()
        {
            byte[] command = new byte[] { HandleBasedPlatform.GnCommandDiscover };
            await this._gnCommand.Write(base.encoder.Encrypt(command), false);
        }

        /// <summary>
        /// Listeners are keyed by the characteristic's UUID. The list is copied with ToArray, so a
        /// listener can remove itself during the callback without breaking the loop. Unknown
        /// handles reach no listener.
        /// </summary>
        private void NotifyListeners(int handle, byte[] value)
        {
            GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByHandle(handle);
            if (gattCharacteristic != null)
            {
                Guid uuid = new Guid(gattCharacteristic.UUID);
                if (this.listeners.ContainsKey(uuid))
                {
                    foreach (DataChanged listener in this.listeners[uuid].ToArray())
                    {
                        listener(uuid, value);
                    }
                }
                HandleBasedPlatform.logger.Trace("{0} Notification {1}:{2} Value {3}", base.device.UUID, gattCharacteristic.Name, handle, new LogArgumentDeferred(() => BitConverter.ToString(value)));
            }
        }

        /// <summary>
        /// Unsubscribes the notification handler and, outside bond creation, falls back to the
        /// passthrough encoder so the next session starts unencrypted. All pending waits are
        /// completed as failed without the Disconnected flag, so their waiters throw
        /// HIPlatformException rather than a disconnect exception.
        /// </summary>
        internal override void Disconnect()
        {
            if (this._gnNotification != null)
            {
                this._gnNotification.OnCharacteristicChanged -= new CharacteristicChanged(this.Notification);
                this._gnNotification = null;
            }
            if (!this._inTrustedBondCreation)
            {
                base.encoder = new PassthroughDeEncoder();
            }
            base.Disconnect();
            foreach (OutstandingWait value in this._waitQueue.Values)
            {
                value.Success = false;
                value.Handle.Set();
            }
            this._waitQueue.Clear();
        }

        /// <summary>
        /// A characteristic goes through the command channel only if it has a positive handle and
        /// either needs no bond or the link is trusted; otherwise the base class handles it
        /// directly.
        /// </summary>
        private bool IsHandleControlled(GATTCharacteristic ch)
        {
            if (ch.Handle <= 0)
            {
                return false;
            }
            return !ch.TrustedBondRequired || base.State == HIPlatformConnectionState.TrustedConnected;
        }

        /// <summary>
        /// Reads one value through the command channel. If Size fits within MTU minus overhead (4,
        /// or 8 with MIC), one ReadHandles command is used; otherwise a ReadBlob starting at offset
        /// 0 is used. Example: MTU 23 without MIC allows 19 bytes, so Size 19 is a plain read and
        /// Size 20 is a blob read. The result comes from the waiter filled by the readout handlers.
        /// </summary>
        public override async Task<byte[]> GetData(Guid uuid)
        {
            int overhead;
            GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByUUID(uuid);
            int handle = gattCharacteristic.Handle;
            if (!this.IsHandleControlled(gattCharacteristic))
            {
                return await base.GetData(uuid);
            }
            if (gattCharacteristic.TrustedBondRequired && base.State != HIPlatformConnectionState.TrustedConnected)
            {
                throw new NoTrustedBondException(base.device);
            }
            if (!this._waitQueue.TryGetValue(handle, out OutstandingWait outstandingWait))
            {
                outstandingWait = new OutstandingWait();
                this._waitQueue.Add(handle, outstandingWait);
            }
            overhead = (!this._gnMessageIntegrityCheck.MicEnabled ? 4 : 8);
            // Reset before writing, so a signal left from an earlier request cannot end this wait
            // before the reply arrives.
            outstandingWait.Handle.Reset();
            await this._gnCommand.Write(new DataToWrite(() => {
                if ((long)gattCharacteristic.Size <= (long)(ulong)base.device.MTU - (long)overhead)
                {
                    byte[] readCommand = new byte[] { HandleBasedPlatform.GnCommandReadHandles, (byte)(handle & 255) };
                    return base.encoder.Encrypt(readCommand);
                }
                // Sets up blob state before sending the first chunk request; HandleBlobReadOut
                // uses it to continue and to finish.
                this._onGoingBlobRequest = gattCharacteristic;
                this._blobResponse = null;
                byte[] blobCommand = new byte[] { HandleBasedPlatform.GnCommandReadBlob, (byte)(handle & 255), 0, 0 };
                return base.encoder.Encrypt(blobCommand);
            }), false);
            // Waits up to five seconds; an error-code notification or a disconnect makes
            // WaitForResponse throw instead of returning.
            await this.WaitForResponse((byte)handle);
            return outstandingWait.Result;
        }

        /// <summary>
        /// Writes [WriteHandle, handle, data...] encrypted. No reply is awaited; failures reported
        /// later by error-code notifications only reach a waiter registered for that handle.
        /// SafeWrite from the characteristic is passed on to the write.
        /// </summary>
        public override Task SetData(Guid uuid, byte[] data)
        {
            GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByUUID(uuid);
            int handle = gattCharacteristic.Handle;
            if (!this.IsHandleControlled(gattCharacteristic))
            {
                return base.SetData(uuid, data);
            }
            if (gattCharacteristic.TrustedBondRequired && base.State != HIPlatformConnectionState.TrustedConnected)
            {
                throw new NoTrustedBondException(base.device);
            }
            return this._gnCommand.Write(new DataToWrite(() => {
                byte[] command = new byte[2 + data.Length];
                (new byte[] { HandleBasedPlatform.GnCommandWriteHandle, (byte)(handle & 255) }).CopyTo(command, 0);
                data.CopyTo(command, 2);
                HandleBasedPlatform.logger.Trace("{0} Write {1}:{2} Value {3}", base.device.UUID, gattCharacteristic.Name, gattCharacteristic.Handle, new LogArgumentDeferred(() => BitConverter.ToString(data)));
                return base.encoder.Encrypt(command);
            }), gattCharacteristic.SafeWrite);
        }

        /// <summary>
        /// The caller supplies the full plaintext including the opcode. A copy is encrypted, so the
        /// caller's array is untouched whatever Encrypt does with its input.
        /// </summary>
        internal async Task WriteDataToCommandInterface(byte[] data)
        {
            await this._gnCommand.Write(new DataToWrite(() => {
                byte[] copy = new byte[data.Length];
                Array.Copy(data, copy, data.Length);
                return base.encoder.Encrypt(copy);
            }), false);
        }

        internal override async void AddDeviceListener(Guid uuid)
        {
            await this.SetNotificationFlag(uuid, true);
        }

        /// <summary>
        /// Errors are swallowed so that removing a listener during teardown never throws.
        /// </summary>
        internal override async void RemoveDeviceListener(Guid uuid)
        {
            try
            {
                await this.SetNotificationFlag(uuid, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles without command-channel control go to the base listener methods. Controlled
        /// characteristics change flag handle-1 only if they are Notifying. Example: handle 5
        /// changes flag 4, then the vector is sent; a disconnect during that write is ignored.
        /// </summary>
        private async Task SetNotificationFlag(Guid uuid, bool flagValue)
        {
            GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByUUID(uuid);
            int handle = gattCharacteristic.Handle;
            if (!this.IsHandleControlled(gattCharacteristic))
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
            else if (gattCharacteristic.Notifying)
            {
                this._notificationVector[handle - 1] = flagValue;
                try
                {
                    await this.WriteNotificationVector(false);
                }
                catch (BLEDeviceDisconnectedException)
                {
                }
            }
        }

        /// <summary>
        /// Returns the first characteristic the service reports for the UUID, or null when there is
        /// none.
        /// </summary>
        private async Task<IBLECharacteristics> FindCharacteristics(IBLEService service, Guid uuid)
        {
            List<IBLECharacteristics> characteristics = await service.DiscoverCharacteristics(new List<Guid>()
            {
                uuid
            });
            if (characteristics.Count <= 0)
            {
                return null;
            }
            return characteristics[0];
        }

        /// <summary>
        /// Runs once per connection. All characteristic fields are cleared and filled from each
        /// service found for _services, so a later service overwrites an earlier one. Every
        /// returned service must expose the public key. Outside DFU mode Notification listens on
        /// the notify characteristic. In DFU mode it listens on the challenge characteristic until
        /// authentication. The FIT service is optional.
        /// </summary>
        private async Task DiscoverGNCharacteristics()
        {
            if (!this._fullCharacteristicsDiscovered)
            {
                HandleBasedPlatform.logger.Trace("Doing GN Property Discovery");
                this._gnNotification = null;
                this._gnVersion = null;
                this._gnTrustedAppChallenge = null;
                this._gnSecurityCap = null;
                this._gnPublicKey = null;
                this._gnPasscodeRetryAttemptsLeft = null;
                this._gnCommand = null;
                this._fitProtocolConfig = null;
                foreach (IBLEService service in await base.device.DiscoverServices(this._services))
                {
                    this._gnNotification = await this.FindCharacteristics(service, (this._dfuMode ? GNConstants.DFUNotify : GNConstants.GNNotify));
                    this._gnVersion = await this.FindCharacteristics(service, (this._dfuMode ? GNConstants.DFUVersion : GNConstants.GNVersion));
                    this._gnTrustedAppChallenge = await this.FindCharacteristics(service, (this._dfuMode ? GNConstants.DFUTrustedAppChallenge : GNConstants.GNTrustedAppChallenge));
                    this._gnSecurityCap = await this.FindCharacteristics(service, (this._dfuMode ? GNConstants.DFUSecurityCap : GNConstants.GNSecurityCap));
                    this._gnPublicKey = await this.FindCharacteristics(service, (this._dfuMode ? GNConstants.DFUPublicKey : GNConstants.GNPublicKey));
                    this._gnPasscodeRetryAttemptsLeft = await this.FindCharacteristics(service, (this._dfuMode ? GNConstants.DFUPasscodeAttemptsLeft : GNConstants.GNPasscodeAttemptsLeft));
                    this._gnCommand = await this.FindCharacteristics(service, (this._dfuMode ? GNConstants.DFUCommand : GNConstants.GNCommand));
                    if (this._gnNotification != null)
                    {
                        if (!this._dfuMode)
                        {
                            this._gnNotification.OnCharacteristicChanged += new CharacteristicChanged(this.Notification);
                        }
                        else if (this._gnTrustedAppChallenge == null)
                        {
                            throw new BLEDeviceException(base.device, "gnTrustedAppChallenge is null");
                        }
                        else
                        {
                            this._gnTrustedAppChallenge.OnCharacteristicChanged += new CharacteristicChanged(this.Notification);
                        }
                    }
                    else
                    {
                        HandleBasedPlatform.logger.Trace("Missing Notification Characteristics");
                    }
                    if (this._gnPublicKey == null)
                    {
                        throw new BLEDeviceException(base.device, "We didn't get the gnPublicKey");
                    }
                    this._fullCharacteristicsDiscovered = true;
                }
                // No service returned at all leaves the flag false and is treated as fatal.
                if (!this._fullCharacteristicsDiscovered)
                {
                    throw new BLEDeviceException(base.device, "Could not resolve characteristics for the BLE command Gatt Service");
                }
                IBLEService fitService = (await base.device.DiscoverServices(new List<Guid>()
                {
                    GNConstants.FITService
                })).FirstOrDefault<IBLEService>();
                if (fitService != null)
                {
                    this._fitProtocolConfig = await this.FindCharacteristics(fitService, GNConstants.FitProtocolConfig);
                    if (this._fitProtocolConfig == null)
                    {
                        HandleBasedPlatform.logger.Trace("We didn't get the FitProtocolConfig");
                    }
                }
                else
                {
                    HandleBasedPlatform.logger.Trace("HI does not expose FitService");
                }
                // On the first run from InitializePlatform the MIC object does not exist yet;
                // ReadTrustConnectionParameters applies the flag after creating it.
                if (this._gnMessageIntegrityCheck != null)
                {
                    this._gnMessageIntegrityCheck.FlagMicDisabled = !this.UseMICIfPossible;
                }
            }
        }

        /// <summary>
        /// Writes a fixed request to the security capability characteristic, reads it back and
        /// decodes it. Example: data 02 00 01 00 06 on a little-endian machine gives version 2, key
        /// index 1, and 6 &amp; 3 = 2, which selects Passcode. A result of 0 selects None. It then
        /// creates the MIC object from the FIT config byte, or from 0 without it.
        /// </summary>
        private async Task ReadTrustConnectionParameters()
        {
            await this._gnVersion.Read();
            HandleBasedPlatform.logger.Trace("Asking for security capabilities");
            await this._gnSecurityCap.Write(new byte[] { 4, 0, 0, 0, 0 }, false);
            await this._gnSecurityCap.Read();
            HandleBasedPlatform.logger.Trace("Got security capabilities {0}", new LogArgumentDeferred(() => BitConverter.ToString(this._gnSecurityCap.Data)));
            this._version = BitConverter.ToUInt16(this._gnSecurityCap.Data, 0);
            this._appKeyIndex = BitConverter.ToUInt16(this._gnSecurityCap.Data, 2);
            switch (this._gnSecurityCap.Data[4] & 3)
            {
                case HandleBasedPlatform.SecurityCapabilityAppDirect:
                    {
                        base.TrustedBondMethod = HIPlatformTrustedBondMethod.Boot;
                        break;
                    }
                case HandleBasedPlatform.SecurityCapabilityPasscode:
                    {
                        base.TrustedBondMethod = HIPlatformTrustedBondMethod.Passcode;
                        break;
                    }
                case HandleBasedPlatform.SecurityCapabilityDFU:
                    {
                        base.TrustedBondMethod = HIPlatformTrustedBondMethod.DFU;
                        break;
                    }
                default:
                    {
                        base.TrustedBondMethod = HIPlatformTrustedBondMethod.None;
                        break;
                    }
            }
            if (this._fitProtocolConfig != null)
            {
                await this._fitProtocolConfig.Read();
                HandleBasedPlatform.logger.Trace("fitProtocolConfig {0}", new LogArgumentDeferred(() => BitConverter.ToString(this._fitProtocolConfig.Data)));
                this._gnMessageIntegrityCheck = new GNMessageIntegrityCheck(this._fitProtocolConfig.Data[0]);
                HandleBasedPlatform.logger.Trace("Message Integrity Check state {0}", this._gnMessageIntegrityCheck.CompatibilityState);
            }
            else
            {
                this._gnMessageIntegrityCheck = new GNMessageIntegrityCheck(0);
                HandleBasedPlatform.logger.Trace("Message Integrity Check not supported by HI firmware");
            }
            this._gnMessageIntegrityCheck.FlagMicDisabled = !this.UseMICIfPossible;
        }

        /// <summary>
        /// The setter requires ReadTrustConnectionParameters to have run, since it updates the MIC
        /// object's flag before the base value.
        /// </summary>
        public override bool UseMICIfPossible
        {
            get
            {
                return base.UseMICIfPossible;
            }
            set
            {
                this._gnMessageIntegrityCheck.FlagMicDisabled = !value;
                base.UseMICIfPossible = value;
            }
        }

        /// <summary>
        /// Returns 5 when the device has no attempts characteristic; otherwise returns the first
        /// byte read from it.
        /// </summary>
        public override async Task<uint> GetPasscodeAttemptsLeft()
        {
            uint attemptsLeft = 5;
            if (this._gnPasscodeRetryAttemptsLeft != null)
            {
                await this._gnPasscodeRetryAttemptsLeft.Read();
                attemptsLeft = this._gnPasscodeRetryAttemptsLeft.Data[0];
            }
            return attemptsLeft;
        }

        /// <summary>
        /// Finds the battery characteristic in the LEA service on first use, keeping the last match
        /// found. Raw value 1 maps to Critical, 5 to Low, and anything else, or a missing
        /// characteristic, to Normal.
        /// </summary>
        public override async Task<HIPlatformBatteryLevel> GetBatteryLevel()
        {
            HIPlatformBatteryLevel batteryLevel;
            if (this._gnBatteryLevel == null)
            {
                List<IBLEService> services = await base.device.DiscoverServices(new List<Guid>()
                {
                    GNConstants.LeaService
                });
                foreach (IBLEService service in services)
                {
                    this._gnBatteryLevel = await this.FindCharacteristics(service, GNConstants.GNBatteryLevel);
                }
            }
            if (this._gnBatteryLevel == null)
            {
                batteryLevel = HIPlatformBatteryLevel.Normal;
            }
            else
            {
                await this._gnBatteryLevel.Read();
                switch (this._gnBatteryLevel.Data[0])
                {
                    case 1:
                        {
                            batteryLevel = HIPlatformBatteryLevel.Critical;
                            break;
                        }
                    case 5:
                        {
                            batteryLevel = HIPlatformBatteryLevel.Low;
                            break;
                        }
                    default:
                        {
                            batteryLevel = HIPlatformBatteryLevel.Normal;
                            break;
                        }
                }
            }
            return batteryLevel;
        }

        /// <summary>
        /// Sends an auth blob and checks the reply. The wait is armed before the write so
        /// Notification can signal it. The reply is read from the challenge characteristic in DFU
        /// mode and from the notify characteristic otherwise, as [type][status][encrypted] or
        /// [status][encrypted]. The status may throw a specific AuthException. The decrypted bytes
        /// must be one byte plus the fixed greeting; that first byte is returned.
        /// </summary>
        private async Task<byte[]> RespondWithAuth(byte[] auth)
        {
            IBLECharacteristics replyCharacteristic = this._dfuMode ? this._gnTrustedAppChallenge : this._gnNotification;
            TrustedBondOutstandingWait bondWait = this._trustedBondNotificationHandle;
            bondWait.InProcess = true;
            bondWait.Handle.Reset();
            bondWait.Success = false;
            await this._gnTrustedAppChallenge.Write(auth, false);
            // Blocks a pool thread, not the caller, for up to 60 seconds; a timeout leaves Success
            // false and ends in AuthNotAcceptedException.
            await Task.Run(() => bondWait.Handle.WaitOne(60000));
            int statusIndex = (!this._dfuMode ? 1 : 0);
            if (bondWait.Disconnected)
            {
                HandleBasedPlatform.logger.Trace("{0} RespondWithAuth disconnected", base.device.UUID);
                throw new BLEDeviceDisconnectedException(base.device);
            }
            // Fewer than two reply bytes also counts as rejection, since at least a status and
            // some ciphertext are needed.
            if (!bondWait.Success || replyCharacteristic.Data.Length < 2)
            {
                HandleBasedPlatform.logger.Trace("{0} RespondWithAuth AuthException", base.device.UUID);
                throw new AuthNotAcceptedException(base.device);
            }
            HandleBasedPlatform.logger.Trace("{0} RespondWithAuth ThrowAuthExceptionOnCode code: {1}", base.device.UUID, replyCharacteristic.Data[statusIndex]);
            AuthException.ThrowAuthExceptionOnCode(base.device, replyCharacteristic.Data[statusIndex]);
            byte[] encrypted = new byte[replyCharacteristic.Data.Length - (statusIndex + 1)];
            Array.Copy(replyCharacteristic.Data, statusIndex + 1, encrypted, 0, replyCharacteristic.Data.Length - (statusIndex + 1));
            byte[] decrypted = base.encoder.Decrypt(encrypted);
            string response = Encoding.UTF8.GetString(decrypted, 1, decrypted.Length - 1);
            if (!HandleBasedPlatform.EncryptionResponse.Equals(response))
            {
                throw new DecryptErrorException(base.device);
            }
            // In DFU mode, normal notification handling starts only now, moving from the challenge
            // characteristic to the notify characteristic.
            if (this._dfuMode)
            {
                this._gnTrustedAppChallenge.OnCharacteristicChanged -= new CharacteristicChanged(this.Notification);
                this._gnNotification.OnCharacteristicChanged += new CharacteristicChanged(this.Notification);
            }
            return decrypted;
        }

        /// <summary>
        /// The address is the last six bytes of the challenge; a 36-byte challenge gives bytes 30
        /// to 35.
        /// </summary>
        private byte[] GetBluetoothAddress(byte[] challenge)
        {
            byte[] address = new byte[6];
            Array.Copy(challenge, challenge.Length - address.Length, address, 0, address.Length);
            return address;
        }

        /// <summary>
        /// The identifier is the first 20 bytes of the challenge; GetChallenge only returns once at
        /// least 20 bytes are present.
        /// </summary>
        private byte[] GetHIID(byte[] challenge)
        {
            byte[] hiid = new byte[20];
            Array.Copy(challenge, 0, hiid, 0, 20);
            return hiid;
        }

        /// <summary>
        /// Creates the address, identifier and discovery pseudo-properties once per platform, with
        /// empty GUIDs because no characteristic backs them. Address and identifier are refreshed
        /// from every new challenge.
        /// </summary>
        private void UpdatePropertiesFromChallenge(byte[] challenge)
        {
            IHIProperty bluetoothAddress;
            if (!this.properties.TryGetValue(typeof(DeviceBTAddress).FullName, out bluetoothAddress))
            {
                DeviceBTAddress deviceBTAddress = new DeviceBTAddress();
                deviceBTAddress.Initialize(this, "Bluetooth Address", new Guid());
                bluetoothAddress = deviceBTAddress;
                this.properties.Add(typeof(DeviceBTAddress).FullName, deviceBTAddress);
            }
            if (!this.properties.TryGetValue(typeof(DeviceHIID).FullName, out IHIProperty hiid))
            {
                DeviceHIID deviceHIID = new DeviceHIID();
                deviceHIID.Initialize(this, "HIID", new Guid());
                hiid = deviceHIID;
                this.properties.Add(typeof(DeviceHIID).FullName, deviceHIID);
            }
            if (!this.properties.TryGetValue(typeof(DiscoverProperties).FullName, out IHIProperty discovery))
            {
                this._deviceDiscovery = new DiscoverProperties();
                this._deviceDiscovery.Initialize(this, "DeviceDiscovery", new Guid());
                this.properties.Add(typeof(DiscoverProperties).FullName, this._deviceDiscovery);
            }
            ((DeviceBTAddress)bluetoothAddress).Data = this.GetBluetoothAddress(challenge);
            ((DeviceHIID)hiid).Data = this.GetHIID(challenge);
        }

        private void UpdateMicProperty()
        {
            // Publishes the current MIC object as a property, replacing any earlier one, so
            // callers see the state of this bond.
            this.properties[typeof(GNMessageIntegrityCheck).FullName] = this._gnMessageIntegrityCheck;
        }

        /// <summary>
        /// Polls a characteristic until it returns at least minSize bytes. Device errors wait 1.5
        /// seconds and retry. A disconnect exception is thrown again, so the loop cannot outlive
        /// the connection.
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
                catch (BLEDeviceDisconnectedException exception)
                {
                    throw exception;
                }
                catch (BLEDeviceException)
                {
                    await this._waitHandle.Delay(1500);
                }
            }
            return characteristic.Data;
        }

        /// <summary>
        /// Discovery runs first because the bond methods may be called after a reconnect cleared
        /// the characteristic fields.
        /// </summary>
        private async Task GetPublicKey()
        {
            await this.DiscoverGNCharacteristics();
            await this.UpdateCharacteristics(this._gnPublicKey, 1);
        }

        /// <summary>
        /// Reads a fresh challenge of at least 20 bytes. If the previous challenge read was less
        /// than 7 seconds ago, it first waits through _waitHandle. The time is stamped before
        /// polling.
        /// </summary>
        private async Task<byte[]> GetChallenge()
        {
            await this.DiscoverGNCharacteristics();
            if (this._lastChallenge != new DateTime())
            {
                TimeSpan elapsed = DateTime.Now.Subtract(this._lastChallenge);
                if (elapsed.TotalSeconds < 7)
                {
                    await this._waitHandle.Delay((int)elapsed.TotalMilliseconds);
                }
            }
            this._lastChallenge = DateTime.Now;
            return await this.UpdateCharacteristics(this._gnTrustedAppChallenge, 20);
        }

        /// <summary>
        /// Boot bond. The first auth is expected to throw HIWaitsForRebootException, which keeps
        /// the shared key and sets WaitingForBoot. The device must then disconnect within two
        /// minutes. WaitForBootRetryPolicy repeats the finalize step with that secret until the
        /// device returns the shared index. The link is then reinitialised as trusted, and the bond
        /// information is stored and returned.
        /// </summary>
        public override async Task<TrustedBondInformation> CreateTrustedBondUsingBoot(CancellationToken cancellationToken)
        {
            if (this._inTrustedBondCreation)
            {
                throw new BLEDeviceException(base.device, "Trusted bond already in progress");
            }
            if (base.TrustedBondMethod != HIPlatformTrustedBondMethod.Boot)
            {
                throw new WrongTrustedBondMethodException(base.device);
            }
            TrustedBondInformation trustedBondInformation;
            try
            {
                this._inTrustedBondCreation = true;
                base.State = HIPlatformConnectionState.StartingTrustedBond;
                P6TrustKeyHandler p6TrustKeyHandler = new P6TrustKeyHandler(this._version, this._appKeyIndex);
                // The AES encoder is in place before the challenge is read, because
                // UpdateChallenge and GenerateKeys work on it.
                base.encoder = new AESDeEncoder(this._baseKey, this._gnMessageIntegrityCheck.MicEnabled)
                {
                    DebugHook = this.DebugHook
                };
                await this.GetPublicKey();
                await this.GetChallenge();
                this.UpdatePropertiesFromChallenge(this._gnTrustedAppChallenge.Data);
                p6TrustKeyHandler.UpdateChallenge(this._gnTrustedAppChallenge.Data, base.encoder);
                p6TrustKeyHandler.SetHIPublicKey(this._gnPublicKey.Data);
                p6TrustKeyHandler.GenerateKeys(base.encoder);
                TrustedBondInformation bondInformation = new TrustedBondInformation();
                try
                {
                    // MIC decides between the two first-stage connect types.
                    await this.RespondWithAuth(p6TrustKeyHandler.GenerateAuth(base.encoder, (this._gnMessageIntegrityCheck.MicEnabled ? (byte)HIPlatformConnectType.AppDirectFirstMic : (byte)HIPlatformConnectType.AppDirectFirst), 0));
                }
                catch (HIWaitsForRebootException)
                {
                    base.TrustedBondStarted = DateTime.Now;
                    base.State = HIPlatformConnectionState.WaitingForBoot;
                    bondInformation.SharedAppSecret = p6TrustKeyHandler.SharedAppKey;
                }
                await this.WaitForHiDisconnectAsync(cancellationToken);
                WaitForBootRetryPolicy waitForBootRetryPolicy = new WaitForBootRetryPolicy(cancellationToken, bondInformation.SharedAppSecret);
                bondInformation.SharedAppIndex = await waitForBootRetryPolicy.Run(this.WaitForHiDisconnectAsync, (secret, token) => this.FinalizeTrustedBondUsingBootAsync(secret));
                // Cleared before reinitialising, so notifications during
                // ReInitializeAfterReconnect are treated as normal traffic; the finally clears it
                // again on every failure path.
                this._inTrustedBondCreation = false;
                await base.ReInitializeAfterReconnect();
                base.State = HIPlatformConnectionState.TrustedConnected;
                this.UpdateMicProperty();
                this._bondInformation = bondInformation;
                trustedBondInformation = bondInformation;
            }
            finally
            {
                this._inTrustedBondCreation = false;
            }
            return trustedBondInformation;
        }

        /// <summary>
        /// Second boot stage, run after the device reconnects. It rediscovers, waits for a
        /// challenge of at least 36 bytes, and builds a new encoder and keys from the shared
        /// secret. It authenticates with the second-stage connect type and returns the first
        /// decrypted reply byte as the shared app index.
        /// </summary>
        private async Task<byte> FinalizeTrustedBondUsingBootAsync(byte[] sharedSecret)
        {
            await this.WaitForConnect();
            await this.DiscoverGNCharacteristics();
            await this.UpdateCharacteristics(this._gnTrustedAppChallenge, 36);
            base.encoder = new AESDeEncoder(this._baseKey, this._gnMessageIntegrityCheck.MicEnabled)
            {
                DebugHook = this.DebugHook
            };
            P6TrustKeyHandler p6TrustKeyHandler = new P6TrustKeyHandler(this._version, this._appKeyIndex);
            p6TrustKeyHandler.UpdateChallenge(this._gnTrustedAppChallenge.Data, base.encoder);
            p6TrustKeyHandler.SetSharedAppKey(sharedSecret);
            p6TrustKeyHandler.GenerateKeys(base.encoder);
            byte[] data = await this.RespondWithAuth(p6TrustKeyHandler.GenerateAuth(base.encoder, this.GetConnectType(false), 0));
            HandleBasedPlatform.logger.Trace("Received sharedAppIndex value = {0}", data[0]);
            return data[0];
        }

        public override bool InTrustedBondCreation
        {
            get
            {
                return this._inTrustedBondCreation;
            }
        }

        /// <summary>
        /// DFU bond. It uses the same key steps as the boot bond but with the AppDFU connect type
        /// and no reboot. WaitingForDFUBond is set before the reply is awaited so Notification
        /// still treats incoming data as the bond answer.
        /// </summary>
        public override async Task CreateTrustedBondForDFU()
        {
            if (base.TrustedBondMethod != HIPlatformTrustedBondMethod.DFU)
            {
                throw new WrongTrustedBondMethodException(base.device);
            }
            try
            {
                this._inTrustedBondCreation = true;
                base.State = HIPlatformConnectionState.StartingTrustedBond;
                P6TrustKeyHandler p6TrustKeyHandler = new P6TrustKeyHandler(this._version, this._appKeyIndex);
                base.encoder = new AESDeEncoder(this._baseKey, this._gnMessageIntegrityCheck.MicEnabled)
                {
                    DebugHook = this.DebugHook
                };
                await this.GetPublicKey();
                await this.GetChallenge();
                this.UpdatePropertiesFromChallenge(this._gnTrustedAppChallenge.Data);
                p6TrustKeyHandler.UpdateChallenge(this._gnTrustedAppChallenge.Data, base.encoder);
                p6TrustKeyHandler.SetHIPublicKey(this._gnPublicKey.Data);
                p6TrustKeyHandler.GenerateKeys(base.encoder);
                base.State = HIPlatformConnectionState.WaitingForDFUBond;
                await this.RespondWithAuth(p6TrustKeyHandler.GenerateAuth(base.encoder, (byte)HIPlatformConnectType.AppDFU, 0));
                base.State = HIPlatformConnectionState.TrustedConnected;
                await base.ReInitializeAfterReconnect();
            }
            finally
            {
                this._inTrustedBondCreation = false;
            }
        }

        /// <summary>
        /// Passcode bond. The passcode is combined with the 20-byte identifier from the challenge
        /// before the keys are generated. The connect type depends on MIC. The returned bond
        /// information is built from the reply and the key handler.
        /// </summary>
        public override async Task<TrustedBondInformation> CreateTrustedBondUsingPasscode(string passcode)
        {
            if (base.TrustedBondMethod != HIPlatformTrustedBondMethod.Passcode)
            {
                throw new WrongTrustedBondMethodException(base.device);
            }
            TrustedBondInformation trustedBondInformation;
            try
            {
                this._inTrustedBondCreation = true;
                base.State = HIPlatformConnectionState.StartingTrustedBond;
                P6TrustKeyHandler p6TrustKeyHandler = new P6TrustKeyHandler(this._version, this._appKeyIndex);
                base.encoder = new AESDeEncoder(this._baseKey, this._gnMessageIntegrityCheck.MicEnabled)
                {
                    DebugHook = this.DebugHook
                };
                await this.GetPublicKey();
                await this.GetChallenge();
                this.UpdatePropertiesFromChallenge(this._gnTrustedAppChallenge.Data);
                p6TrustKeyHandler.UpdateChallenge(this._gnTrustedAppChallenge.Data, base.encoder);
                p6TrustKeyHandler.SetPasscode(this.GetHIID(this._gnTrustedAppChallenge.Data), passcode);
                p6TrustKeyHandler.SetHIPublicKey(this._gnPublicKey.Data);
                p6TrustKeyHandler.GenerateKeys(base.encoder);
                base.State = HIPlatformConnectionState.WaitingForPasscode;
                byte[] reply = await this.RespondWithAuth(p6TrustKeyHandler.GenerateAuth(base.encoder, (this._gnMessageIntegrityCheck.MicEnabled ? (byte)HIPlatformConnectType.AppPassCodeMic : (byte)HIPlatformConnectType.AppPassCode), 0));
                base.State = HIPlatformConnectionState.TrustedConnected;
                await base.ReInitializeAfterReconnect();
                TrustedBondInformation bondInformation = new TrustedBondInformation(reply, p6TrustKeyHandler);
                this._bondInformation = bondInformation;
                trustedBondInformation = bondInformation;
            }
            finally
            {
                this._inTrustedBondCreation = false;
            }
            return trustedBondInformation;
        }

        /// <summary>
        /// Reconnects a known bond from its stored secret and index, with the session connect type.
        /// _inTrustedBondCreation stays false, yet StartingTrustedBond still routes the reply to
        /// RespondWithAuth because InProcess is set. Outside DFU mode the saved notification vector
        /// is sent again at the end.
        /// </summary>
        public override async Task EstablishTrustedBond(TrustedBondInformation information)
        {
            base.State = HIPlatformConnectionState.StartingTrustedBond;
            base.encoder = new AESDeEncoder(this._baseKey, this._gnMessageIntegrityCheck.MicEnabled)
            {
                DebugHook = this.DebugHook
            };
            await this.DiscoverGNCharacteristics();
            P6TrustKeyHandler p6TrustKeyHandler = new P6TrustKeyHandler(this._version, this._appKeyIndex);
            this.UpdatePropertiesFromChallenge(await this.GetChallenge());
            p6TrustKeyHandler.UpdateChallenge(this._gnTrustedAppChallenge.Data, base.encoder);
            p6TrustKeyHandler.SetSharedAppKey(information.SharedAppSecret);
            p6TrustKeyHandler.GenerateKeys(base.encoder);
            // The MIC property is published before auth, so its state is visible even if
            // authentication fails.
            this.UpdateMicProperty();
            await this.RespondWithAuth(p6TrustKeyHandler.GenerateAuth(base.encoder, this.GetConnectType(true), information.SharedAppIndex));
            await base.ReInitializeAfterReconnect();
            this._bondInformation = information;
            base.State = HIPlatformConnectionState.TrustedConnected;
            if (!this._dfuMode)
            {
                await this.WriteNotificationVector(true);
            }
        }

        /// <summary>
        /// PlatformCommand and PlatformNotify are pseudo-properties built directly, and
        /// PlatformNotify is kept so Notification can forward decrypted data to it. Any other name
        /// is matched against characteristic RefNames. A handle of 0 or less defers to the base
        /// class. A RefName that resolves to a type and is not yet present becomes a new property,
        /// and the method returns after the first one is added.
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
                PlatformNotify platformNotify = new PlatformNotify();
                this._platformNotify = platformNotify;
                property = platformNotify;
            }
            if (property != null)
            {
                await property.Initialize(this, name, new Guid());
                this.properties.Add(name, property);
            }
            else
            {
                foreach (GATTServiceDescription service in this.serverDescription.Services)
                {
                    foreach (GATTCharacteristic characteristic in service.Characteristics)
                    {
                        if (!name.Equals(characteristic.RefName))
                        {
                            continue;
                        }
                        if (characteristic.Handle <= 0)
                        {
                            await base.InitializeProperty(name, create, force);
                        }
                        else if (Type.GetType(characteristic.RefName) != null && !this.properties.TryGetValue(characteristic.RefName, out property))
                        {
                            GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByUUID(new Guid(characteristic.UUID));
                            property = this.CreateProperty(gattCharacteristic);
                            if (property != null)
                            {
                                await property.Initialize(this, gattCharacteristic.Name, new Guid(characteristic.UUID));
                                this.properties.Add(characteristic.RefName, property);
                                return;
                            }
                            else
                            {
                                HandleBasedPlatform.logger.Warn("Could not create property for {0}, {1}", gattCharacteristic.Name, gattCharacteristic.UUID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds only when the two-minute delay ends in BLEDeviceDisconnectedException, the
        /// device dropping the link as expected. Running the full delay resets the state to
        /// NotTrustedConnected and throws TrustedBondTimeoutException. After a disconnect, a
        /// cancelled token throws OperationCanceledException.
        /// </summary>
        private async Task WaitForHiDisconnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                await Task.Run(() => this._waitHandle.Delay((int)HandleBasedPlatform.TimeOutForCreatingTrustedBond.TotalMilliseconds), cancellationToken);
                base.State = HIPlatformConnectionState.NotTrustedConnected;
                throw new TrustedBondTimeoutException(base.device);
            }
            catch (BLEDeviceDisconnectedException)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Prepares for a new connection. Discovery is marked stale and delays are interrupted. The
        /// wait queue is swapped before old waiters are woken with Disconnected set, so they throw
        /// BLEDeviceDisconnectedException and later requests use a clean queue. The bond wait is
        /// replaced the same way, keeping its InProcess value.
        /// </summary>
        internal override void Disconnected()
        {
            HandleBasedPlatform.logger.Trace("Platform disconnected");
            this._fullCharacteristicsDiscovered = false;
            this._waitHandle.Interrupt();
            Dictionary<int, OutstandingWait> oldWaitQueue = this._waitQueue;
            this._waitQueue = new Dictionary<int, OutstandingWait>();
            if (this._gnNotification != null)
            {
                this._gnNotification.OnCharacteristicChanged -= new CharacteristicChanged(this.Notification);
            }
            foreach (OutstandingWait value in oldWaitQueue.Values)
            {
                value.Result = null;
                value.Success = false;
                value.Disconnected = true;
                value.Handle.Set();
            }
            bool inProcess = this._trustedBondNotificationHandle.InProcess;
            TrustedBondOutstandingWait previousHandle = this._trustedBondNotificationHandle;
            this._trustedBondNotificationHandle = new TrustedBondOutstandingWait()
            {
                InProcess = inProcess
            };
            previousHandle.Success = false;
            previousHandle.Disconnected = true;
            previousHandle.Handle.Set();
            this.connectedEvent.Set();
            base.Disconnected();
        }

        /// <summary>
        /// A characteristic's P6Impl type name, when it resolves, takes precedence over the base
        /// factory; the type must have a public parameterless constructor.
        /// </summary>
        internal override IHIProperty CreateProperty(GATTCharacteristic gc)
        {
            if (gc.P6Impl != null)
            {
                Type type = Type.GetType(gc.P6Impl);
                if (type != null)
                {
                    return (IHIProperty)Activator.CreateInstance(type);
                }
            }
            return base.CreateProperty(gc);
        }

        public override async Task<HIContent> ReadoutAllSettings()
        {
            // Adds the bond information, default before any bond, to the base settings readout.
            HIContent content = await base.ReadoutAllSettings();
            content.boundInformation = this._bondInformation;
            return content;
        }

        internal override HIPlatformConnectionState InitialConnectedState
        {
            get
            {
                // New connections always start untrusted here; a bond method must run before
                // trusted handles become readable.
                return HIPlatformConnectionState.NotTrustedConnected;
            }
        }

        /// <summary>
        /// Discovery runs first, because Disconnected marks it stale and the base reinitialisation
        /// uses the command characteristics.
        /// </summary>
        internal override async Task ReInitializeAfterReconnect()
        {
            await this.DiscoverGNCharacteristics();
            await base.ReInitializeAfterReconnect();
        }

        /// <summary>
        /// Reads many properties in few commands. Handles are grouped while the sum of their sizes
        /// fits within MTU minus overhead (3, or 7 with MIC). Example: MTU 23 without MIC allows
        /// 20, so sizes 8, 8, 8 send two handles and then one. Larger values use their own property
        /// read, and uncontrolled ones go to base.Read at the end. Progress counts completed
        /// properties out of the array length.
        /// </summary>
        public override async Task Read(IHIProperty[] hiProperties, HIProgressReading progress = null)
        {
            if (hiProperties != null && hiProperties.Length != 0)
            {
                int length = hiProperties.Length;
                int done = 0;
                List<IHIProperty> baseProperties = new List<IHIProperty>();
                List<byte> handles = new List<byte>();
                int batchSize = 0;
                int overhead = (!this._gnMessageIntegrityCheck.MicEnabled ? 3 : 7);
                // The list always starts with the ReadHandles opcode, so Count - 1 is the number
                // of handles queued.
                handles.Add(HandleBasedPlatform.GnCommandReadHandles);
                for (int i = 0; i < hiProperties.Length; i++)
                {
                    IHIProperty property = hiProperties[i];
                    if (property != null)
                    {
                        GATTCharacteristic gattCharacteristic = this.serverDescription.LookupCharacteristicsByUUID(property.UUID);
                        HandleBasedPlatform.logger.Trace("{0} {1}", gattCharacteristic.Name, gattCharacteristic.Size);
                        int handle = gattCharacteristic.Handle;
                        if (!this.IsHandleControlled(gattCharacteristic))
                        {
                            baseProperties.Add(property);
                        }
                        else
                        {
                            if (gattCharacteristic.TrustedBondRequired && base.State != HIPlatformConnectionState.TrustedConnected)
                            {
                                throw new NoTrustedBondException(base.device);
                            }
                            if ((long)gattCharacteristic.Size > (long)(ulong)base.device.MTU - (long)overhead)
                            {
                                HandleBasedPlatform.logger.Trace("Long read");
                                await property.Read();
                                done++;
                                if (progress != null)
                                {
                                    progress(this, done, length);
                                }
                            }
                            else
                            {
                                // Adding this handle would overflow the packet, so the current
                                // batch is sent first and the handle starts a new one.
                                if ((long)gattCharacteristic.Size + (long)batchSize > (long)(ulong)base.device.MTU - (long)overhead)
                                {
                                    done = done + (handles.Count - 1);
                                    await this.WriteReadHandles(handles);
                                    if (progress != null)
                                    {
                                        progress(this, done, length);
                                    }
                                    batchSize = 0;
                                }
                                batchSize += gattCharacteristic.Size;
                                handles.Add((byte)handle);
                            }
                        }
                    }
                }
                done = done + (handles.Count - 1);
                await this.WriteReadHandles(handles);
                if (progress != null)
                {
                    progress(this, done, length);
                }
                if (baseProperties.Count != 0)
                {
                    // Base progress reports its own count, which is added to the running total so
                    // the caller sees one growing figure.
                    await base.Read(baseProperties.ToArray(), (IHIPlatform p, int c, int t) => {
                        done = done + c;
                        if (progress != null)
                        {
                            progress(this, done, length);
                        }
                    });
                }
            }
            else if (progress != null)
            {
                progress(this, 1, 1);
            }
        }

        /// <summary>
        /// Sends one ReadHandles command for every handle in the list and waits for all replies,
        /// each with its own five-second limit. A list holding only the opcode sends nothing. In
        /// both cases the list is reset to the opcode only, ready for the next batch.
        /// </summary>
        private async Task WriteReadHandles(List<byte> handles)
        {
            if (handles.Count > 1)
            {
                for (int i = 1; i < handles.Count; i++)
                {
                    if (!this._waitQueue.TryGetValue((int)handles[i], out OutstandingWait outstandingWait))
                    {
                        this._waitQueue.Add((int)handles[i], outstandingWait = new OutstandingWait());
                    }
                    // Every waiter is reset before the command goes out, so replies cannot be
                    // missed or taken from an earlier request.
                    outstandingWait.Handle.Reset();
                    this.serverDescription.LookupCharacteristicsByHandle(handles[i]);
                }
                Task[] taskArray = new Task[handles.Count];
                taskArray[0] = this._gnCommand.Write(new DataToWrite(() => {
                    byte[] array = handles.ToArray();
                    HandleBasedPlatform.logger.Trace("{0} WriteReadHandles Values {1} ------>", this.Device.UUID, new LogArgumentDeferred(() => BitConverter.ToString(array)));
                    return this.encoder.Encrypt(array);
                }), false);
                for (int j = 1; j < handles.Count; j++)
                {
                    taskArray[j] = this.WaitForResponse(handles[j]);
                }
                await Task.WhenAll(taskArray);
                HandleBasedPlatform.logger.Trace("<------ {0} WriteReadHandles Values Done", this.Device.UUID);
            }
            handles.Clear();
            handles.Add(HandleBasedPlatform.GnCommandReadHandles);
        }

        /// <summary>
        /// Waits up to five seconds for the handle's waiter; a handle with no queued waiter returns
        /// at once. A failure after a disconnect throws BLEDeviceDisconnectedException; any other
        /// failure throws HIPlatformException with the device's error code.
        /// </summary>
        private async Task WaitForResponse(byte handle)
        {
            if (this._waitQueue.TryGetValue((int)handle, out OutstandingWait outstandingWait))
            {
                await Task.Run<bool>(() => outstandingWait.Handle.WaitOne(5000));
                if (!outstandingWait.Success)
                {
                    if (outstandingWait.Disconnected)
                    {
                        throw new BLEDeviceDisconnectedException(base.device);
                    }
                    throw new HIPlatformException(base.device, outstandingWait.ErrorCode);
                }
            }
        }

        /// <summary>
        /// Suppresses per-listener vector writes while the base class adds listeners, then writes
        /// once only if the vector differs from the snapshot. The finally runs this write even when
        /// adding listeners fails part way.
        /// </summary>
        public override async Task AddChangeListeners(IHIProperty[] hiProperties, PropertyChanged changeListeners)
        {
            this._skipWriteNotificationVector = true;
            BitVector bitVector = new BitVector(this._notificationVector);
            try
            {
                await base.AddChangeListeners(hiProperties, changeListeners);
            }
            finally
            {
                this._skipWriteNotificationVector = false;
                if (!bitVector.Equals(this._notificationVector))
                {
                    await this.WriteNotificationVector(false);
                }
            }
        }

        /// <summary>
        /// Session connect types are used for reconnects with a stored bond, and the second direct
        /// types for the boot finalize step; the MIC variants are chosen whenever MIC is enabled.
        /// </summary>
        private byte GetConnectType(bool isSession)
        {
            if (this._gnMessageIntegrityCheck.MicEnabled)
            {
                if (!isSession)
                {
                    return (byte)HIPlatformConnectType.AppDirectSecondMic;
                }
                return (byte)HIPlatformConnectType.AppSessionMic;
            }
            return (byte)(isSession ? HIPlatformConnectType.AppSession : HIPlatformConnectType.AppDirectSecond);
        }
    }
}

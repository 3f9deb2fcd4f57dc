/*
 * Base type for a device property bound to one characteristic, identified by a Guid, on a
 * platform. Initialize must run first, because it supplies the platform and Guid that every other
 * member uses. Data holds a private copy of the last value read, written or notified. Read and
 * Write go through the platform's operation queue when the platform is a BasePlatform with queuing
 * on, and call the platform directly otherwise. Subscribing the first change listener registers
 * DataChanged with the platform, and removing the last one unregisters it.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Tracing;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI.GATT;
using CyveZo.App.HI.Lola;
using CyveZo.App.HI.SafePlatform;

namespace CyveZo.App.HI.Platform {
    public class PlatformProperty : IHIProperty {
        private readonly ITracer _tracer;
        private Guid uuid;
        protected byte[] internalData;
        protected IHIPlatform platform;

        public PlatformProperty() {
            // The tracer is fetched once per instance and waited on synchronously.
            _tracer = Singleton.Get<ITracer>().Result;
        }

        /// <summary>
        /// Initializes the property. Can be asynchronously overridden to do additional initialization work (but only if also calling base.Initialize())
        /// </summary>
        /// <param name="platform">
        /// The platform.
        /// </param>
        /// <param name="uuid">The uuid of the property characteristic on the accessory</param>
        /// <param name="name">Name of the property</param>
        public virtual Task Initialize(IHIPlatform platform, string name, Guid uuid = new Guid()) {
            // With the default empty Guid, reads return null, writes skip the device and listener
            // changes are not passed to the platform.
            this.platform = platform;
            this.uuid = uuid;
            Name = name;
            UUID = uuid;
            return Task.FromResult(true);
        }

        public Guid UUID { get; private set; }

        public IHIPlatform Platform => platform;

        private static readonly ILogger logger = Common.Logging.LogProvider.LogManager.GetLogger<PlatformProperty>();

        protected event PropertyChanged onPropertyChanged;

        public event PropertyChanged OnPropertyChanged {
            add => AddListener(value);
            remove => RemoveListener(value);
        }

        public string Name { get; internal set; }

        /// <summary>
        /// Both accessors clone, so callers can never modify the stored buffer and later changes to
        /// a caller's array do not leak in.
        /// </summary>
        public virtual byte[] Data {
            get => internalData != null ? (byte[]) internalData.Clone() : null;
            internal set => internalData = (value != null) ? (byte[]) value.Clone() : null;
        }

        /// <summary>
        /// Looks the characteristic up on every call, and reports false when the server description
        /// does not contain it.
        /// </summary>
        public bool Readable {
            get {
                GATTCharacteristic characteristic = platform.ServerDescription.LookupCharacteristicsByUUID(uuid);
                return characteristic != null && characteristic.Readable;
            }
        }

        public bool Notifying {
            get {
                GATTCharacteristic characteristic = platform.ServerDescription.LookupCharacteristicsByUUID(uuid);
                return characteristic != null && characteristic.Notifying;
            }
        }

        /// <summary>
        /// Only a non-null result replaces Data, so a failed or empty read keeps the previous
        /// value.
        /// </summary>
        public virtual async Task<byte[]> Read() {
            byte[] toReturn;

            if (platform is BasePlatform {UseQueue: true} basePlatform) {
                toReturn = (byte[]) await basePlatform.Operations.InvokeRead(platform.Device, uuid, GetType().Name, async () => await InternalRead());
            } else {
                toReturn = await InternalRead();
            }
            if (toReturn != null) {
                Data = toReturn;
            }
            return toReturn;
        }

        /// <summary>
        /// Returns null without contacting the device when no Guid was given. Otherwise, raw bytes
        /// pass through DecodeData.
        /// </summary>
        public virtual async Task<byte[]> InternalRead() {
            logger.Trace("{0} >>> InternalRead {1}", platform.Device.UUID, GetType().FullName);
            if (uuid == default(Guid)) {
                return null;
            }
            var toReturn = DecodeData(await platform.GetData(uuid));
            logger.Trace("{0} <<< InternalRead {1}", platform.Device.UUID, GetType().FullName);
            return toReturn;
        }

	    /// <summary>
	    /// Identity by default. Subclasses override it to transform raw bytes before Read stores
	    /// them.
	    /// </summary>
	    internal virtual byte[] DecodeData(byte[] bytes) => bytes;

	    public bool Writable {
            get {
                GATTCharacteristic characteristic = platform.ServerDescription.LookupCharacteristicsByUUID(uuid);
                return characteristic != null && characteristic.Writable;
            }
        }

        public virtual bool PreventNotification => true;

        public virtual async Task Write(byte[] data) {
            var basePlatform = platform as BasePlatform;
            if (basePlatform != null) {
                // A write from the current-active-program property switches the platform to queued
                // mode. Nothing here switches it back, so later reads and writes of every property
                // are queued too.
                basePlatform.UseQueue = basePlatform.UseQueue || this is GN.GNCurrentActiveProgram;
            }

            if (basePlatform != null && basePlatform.UseQueue) {
                await basePlatform.Operations.InvokeWrite(platform.Device, uuid, GetType().Name, async () => {
                    await InternalWrite(data);
                    return null;
                });
            } else {
                await InternalWrite(data);
            }

            // Written listeners run after the write completes. An exception from one is logged and
            // not rethrown, so the write itself still succeeds.
            try {
                OnPropertyWritten?.Invoke(this);
            } catch (Exception e) {
                logger.Error(e, "Unhandled Exception when notify property written listeners");
            }
        }

        public event PropertyChanged OnPropertyWritten;

        /// <summary>
        /// Data is updated before SetData is awaited, so it already shows the new value even if the
        /// device write then fails.
        /// </summary>
        public virtual async Task InternalWrite(byte[] data) {
            const string operationName = "PlatformProperty.InternalWrite";
            // The same start and end markers go to three trace categories, bracketing the whole
            // write.
            _tracer.Log("ProgramChange", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " start");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " start");
            logger.Trace("{0} >>> InternalWrite {1}", platform.Device.UUID, GetType().FullName);
            if (uuid != default(Guid)) {
                Data = data;
                await platform.SetData(uuid, data);
            }
            logger.Trace("{0} <<< InternalWrite {1}", platform.Device.UUID, GetType().FullName);
            _tracer.Log("ProgramChange", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument1", operationName + " end");
            _tracer.Log("ProgramChangeHearingInstrument2", operationName + " end");
        }

        /// <summary>
        /// Raises the change event directly, without the queue's ShouldNotify check, and logs a
        /// handler exception instead of throwing it.
        /// </summary>
        protected void NotifyListeners(IHIProperty property) {
            try {
                onPropertyChanged?.Invoke(property);
            } catch (Exception e) {
                logger.Warn(e, "Unhandled Exception when notify property changed listeners");
            }
        }

        /// <summary>
        /// Only the first subscriber registers with the platform. Later subscribers just join the
        /// delegate, so the platform holds a single callback per property.
        /// </summary>
        private void AddListener(PropertyChanged changed) {
            onPropertyChanged += changed;
            if (uuid == default(Guid)) {
                return;
            }
            if (onPropertyChanged.GetInvocationList().Length == 1) {
                platform.AddListener(uuid, DataChanged);
            }
        }

        private void RemoveListener(PropertyChanged changed) {
            onPropertyChanged -= changed;
            if (uuid == default(Guid)) {
                return;
            }
            // Removing the last handler leaves the delegate null, and that null check is what
            // triggers unregistering from the platform.
            if ((onPropertyChanged == null) || (onPropertyChanged.GetInvocationList().Length == 0)) {
                platform.RemoveListener(uuid, DataChanged);
            }
        }

        /// <summary>
        /// The new value is stored even when nobody listens. With a BasePlatform, the operation
        /// queue may suppress the notification.
        /// </summary>
        protected virtual void DataChanged(Guid uuid, byte[] newValue) {
            Data = newValue;

            if (onPropertyChanged == null) {
                return;
            }

            if (platform is BasePlatform basePlatform) {
                if (basePlatform.Operations.ShouldNotify(this)) {
                    onPropertyChanged(this);
                }
            } else {
                onPropertyChanged(this);
            }
        }

        /// <summary>
        /// Hook for subclasses to reset state when the device drops. GNAllGainData uses it to clear
        /// its Data.
        /// </summary>
        internal virtual void DeviceDisconnected() {}

        /// <summary>
        /// Unregisters from the platform if anyone was subscribed, then drops every subscriber at
        /// once rather than one by one.
        /// </summary>
        internal virtual void Disconnected() {
            if ((onPropertyChanged != null) && (onPropertyChanged.GetInvocationList().Length > 0)) {
                platform.RemoveListener(uuid, DataChanged);
            }
            onPropertyChanged = null;
        }
    }
}

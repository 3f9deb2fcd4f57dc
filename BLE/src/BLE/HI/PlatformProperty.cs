using BLE.HI.GN;
using CyveZo.App.Tracing;
using Common;
using Common.Logging;
using System;
using System.Threading.Tasks;

namespace BLE.HI
{
    /// <summary>
    /// Base for one hearing-instrument value bound to a GATT characteristic by UUID. A default UUID
    /// makes reads return null and writes skip the device.
    /// </summary>
    public class PlatformProperty : IHIProperty
    {
        private static ILogger logger = LogProvider.LogManager.GetLogger<PlatformProperty>();
        protected IHIPlatform platform;
        protected event PropertyChanged onPropertyChanged;
        protected byte[] internalData;
        private readonly ITracer _tracer;

        private Guid uuid;

        /// <summary>
        /// Blocks until the tracer singleton resolves, so construction waits on that lookup.
        /// </summary>
        public PlatformProperty()
        {
            var tracerTask = Common.Singleton.Get<ITracer>();
            tracerTask.Wait();
            _tracer = tracerTask.Result;
        }

        /// <summary>Binds the property to its platform and sets its name and UUID.</summary>
        public virtual Task Initialize(IHIPlatform platform, string name, Guid uuid = default(Guid))
        {
            this.platform = platform;
            this.uuid = uuid;
            Name = name;
            UUID = uuid;
            return Task.FromResult(true);
        }

        public event PropertyChanged OnPropertyWritten;

        /// <summary>
        ///  The object to which the hearing instrument has delegated this responsibility.
        /// </summary>
        public IHIPlatform Platform
        {
          get { return platform; }
        }

        /// <summary>
        /// A uuid is a Universally Unique Identifier.
        /// Used to refer to a <see cref="PlatformProperty">PlatformProperty</see>.
        /// </summary>
        public Guid UUID
        {
            get;
            private set;
        }

        /// <summary>Gets or sets the name of the <see cref="PlatformProperty">PlatformProperty</see>.</summary>
        /// <remarks>The value of this property is set by the 
        /// <see cref="Initialize(IHIPlatform, string, Guid)" /> PlatformProperty method during instantiation.</remarks>
        public string Name { get; internal set; }

        /// <summary>Lets subscribers be notified when the value of this <see cref="PlatformProperty">PlatformProperty</see>
        ///  changes.</summary>
        public event PropertyChanged OnPropertyChanged { add { AddListener(value); } remove { RemoveListener(value); } }

        /// <summary>Read the latest data read from the hearing instrument</summary>
        /// <remarks>Use <see cref="Read()" /> to read directly from the hearing instrument.</remarks>
        public virtual byte[] Data
        {
            // Returns a copy, so callers cannot change the cached bytes in place.
            get
            {
                if (internalData == null)
                    return null;
                return (byte[])internalData.Clone ();
            }
            internal set
            {
                // Stores a copy of the input, so later changes to the caller's array do not reach
                // the cache.
                internalData = value != null ? (byte[])value.Clone() : null;
            }
        }

        /// <summary>
        ///  Returns true if data can be read from hearing instrument.
        /// </summary>
        /// <returns></returns>
        public bool Readable
        {
            get
            {
                // A UUID that is absent from the loaded server description reports as not readable
                // rather than throwing.
                GATT.GATTCharacteristic characteristic = platform.ServerDescription.LookupCharacteristicsByUUID (uuid);
                return characteristic != null && characteristic.Readable;
            }
        }
        /// <summary>
        ///  Returns true if hearing instrument reports property value changes.
        /// </summary>
        /// <returns></returns>
        public bool Notifying
        {
            get
            {
                GATT.GATTCharacteristic characteristic = platform.ServerDescription.LookupCharacteristicsByUUID (uuid);
                return characteristic != null && characteristic.Notifying;
            }
        }

        /// <summary>Reads the value of the <see cref="PlatformProperty">PlatformProperty</see> from the device 
        /// state machine.</summary>
        public virtual async Task<byte[]> Read()
        {
            byte[] readBytes;
            BasePlatform basePlatform = platform as BasePlatform;
            if (basePlatform != null && basePlatform.UseQueue)
            {
                readBytes =  (byte[])await basePlatform.Operations.InvokeRead(platform.Device, uuid, GetType().Name, async () => {
                    return await InternalRead();
                });
            }
            else
            {
                readBytes = await InternalRead();
            }
            
                // A null result leaves the previous cached Data unchanged.
                if (readBytes != null)
                    Data = readBytes;

            return readBytes;
        }

        public virtual async Task<byte[]> InternalRead()
        {
            logger.Trace("{0} >>> InternalRead {1}", platform.Device.UUID, GetType().FullName);

            // A property with no UUID has nothing to read on the device, so it yields null.
            if (uuid == default(Guid))
                return null;

            // DecodeData runs before the value is cached, so subclasses see raw bytes and Data
            // holds the decoded form.
            byte[] result = DecodeData (await platform.GetData (uuid));
            logger.Trace("{0} <<< InternalRead {1}", platform.Device.UUID, GetType().FullName);
            return result;
        }

        /// <summary>
        /// Permits the property to re-interpret the data just read prior to saving it in <see cref="Data"/>
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        internal virtual byte[] DecodeData(byte[] bytes)
        {
          return bytes;
        }

        /// <summary>
        ///  Returns true if the hearing instrument will accept a data over-write.
        /// </summary>
        /// <returns></returns>
        public bool Writable
        {
            get
            {
                bool res = false;
                GATT.GATTCharacteristic characteristic = platform.ServerDescription.LookupCharacteristicsByUUID (uuid);
                if (characteristic != null)
                    res = characteristic.Writable;
                
                return res;
            }
        }

        /// <summary>The platform can override this to disable broadcase of the property
        /// change notification (ex: when a write() is ongoing).</summary>
        public virtual bool PreventNotification {
          get {
            return true;
          }
        }

        /// <summary>Writes the <see cref="PlatformProperty">PlatformProperty</see> to the hearing instrument device.</summary>
        public async virtual Task Write(byte[] data)
        {
            BasePlatform basePlatform = platform as BasePlatform;
            if (basePlatform != null)
            {
              // Writing a GNCurrentActiveProgram switches the platform to queued mode, and nothing
              // here switches it back.
              basePlatform.UseQueue = basePlatform.UseQueue || (this is GNCurrentActiveProgram);
            }
            // Writes to the same UUID that are already queued are cancelled by InvokeWrite, so
            // only the newest value is sent.
            if(basePlatform != null && basePlatform.UseQueue)
                await basePlatform.Operations.InvokeWrite(platform.Device, uuid, GetType().Name, async () => {
                    await InternalWrite(data);
                    return null;
                });
            else
                await InternalWrite(data);
          // OnPropertyWritten fires only after the write finishes. A failing write throws before
          // this point, so listeners are not told.
          try
          {
            // Notify platform listeners that this property has been modified
            PropertyChanged handler = this.OnPropertyWritten;
            if (handler != null) handler(this);
          }
          catch (Exception e)
          {
            logger.Error(e, "Unhandled Exception when notify property written listeners");
          }
        }

      public async virtual Task InternalWrite(byte[] data)
      {
        const string operationName = "PlatformProperty.InternalWrite";
        _tracer.Log("ProgramChange", operationName + " start");
        _tracer.Log("ProgramChangeHearingInstrument1", operationName + " start");
        _tracer.Log("ProgramChangeHearingInstrument2", operationName + " start");

            logger.Trace("{0} >>> InternalWrite {1}", platform.Device.UUID, GetType().FullName);

            // Data is updated before SetData completes, so a failed send still leaves the new
            // value cached.
            if (uuid != default(Guid))
            {
                byte[] oldData = Data;
                Data = data;
                await platform.SetData(uuid, data);
            }
            logger.Trace("{0} <<< InternalWrite {1}", platform.Device.UUID, GetType().FullName);

        _tracer.Log("ProgramChange", operationName + " end");
        _tracer.Log("ProgramChangeHearingInstrument1", operationName + " end");
        _tracer.Log("ProgramChangeHearingInstrument2", operationName + " end");
      }

        /// <summary>notify all Platform listeners that this property has been modified.</summary>
        protected void NotifyListeners(IHIProperty property)
        {
            try
            {
                // Handler exceptions are logged and swallowed, so one faulty subscriber cannot
                // break the caller.
                if (onPropertyChanged != null)
                    onPropertyChanged(property);
            }
            catch (Exception e)
            {
                logger.Warn(e, "Unhandled Exception when notify property changed listeners");
            }
        }

        private void AddListener(PropertyChanged changed)
        {
            onPropertyChanged += changed;
            // Registers with the platform only for the first subscriber, so the device callback is
            // added once however many listeners join.
            if (uuid != default(Guid) && onPropertyChanged.GetInvocationList().Length == 1)
                platform.AddListener(uuid, DataChanged);
        }

        /// <summary>This platform detects property value changes and notifies the Platform listeners so that
        /// subscriber can update their displays.</summary>
        protected virtual void DataChanged(Guid uuid, byte[] newValue)
        {
            Data = newValue;
            if (onPropertyChanged != null)
            {
                BasePlatform basePlatform = platform as BasePlatform;
                if (basePlatform != null) {
                if (basePlatform.Operations.ShouldNotify (this))
                    onPropertyChanged (this);
                } else
                  onPropertyChanged(this);
            }
        }

        internal virtual void DeviceDisconnected()
        {
        }
        /// <summary>
        /// Drops every subscriber and the platform callback in one step. Later subscribers will
        /// register again.
        /// </summary>
        internal virtual void Disconnected()
        {
            if (onPropertyChanged != null && onPropertyChanged.GetInvocationList().Length > 0)
                platform.RemoveListener(uuid, DataChanged);

            onPropertyChanged = null;
        }

        private void RemoveListener(PropertyChanged changed)
        {
            onPropertyChanged -= changed;
            // Unregisters from the platform once the last subscriber leaves.
            if (uuid != default(Guid))
                if (onPropertyChanged == null || onPropertyChanged.GetInvocationList().Length == 0)
                    platform.RemoveListener(uuid, DataChanged);
        }
    }
}

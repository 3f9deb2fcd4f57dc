/*
 * Carries one device property type T between the hearing-instrument platform and the
 * HearingInstrument model, in both directions, with subclasses supplying the mapping.
 * InvokeValueChanged runs when the device reports a value: it logs the raw bytes, tells the model
 * property that root looks up for the property's runtime type, and then calls the subclass
 * ValueChanged, all inside one BeginUpdating/EndUpdating bracket. InvokeApplyValue goes the other
 * way: it fetches T from the platform and passes it to ApplyValue. Both catch and log every
 * exception instead of letting it escape.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.HI;
using Nito.AsyncEx;

namespace CyveZo.App.Model
{
    public abstract class HIPlatformInstrumentPipe<T>
        where T : class, IHIProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformInstrumentPipe<T>>();

        public abstract void ValueChanged(T property, HearingInstrument instrument);
        public abstract Task ApplyValue(T property, HearingInstrument instrument);
        /// <summary>
        /// Defaults to T alone; the registry keys this pipe under every type returned here, so an
        /// override can make one pipe receive several device property types.
        /// </summary>
        public virtual Type[] InstrumentProperties => new Type[] {typeof(T)};
    
        /// <summary>
        /// Model property names whose changes route back to this pipe's ApplyValue; an empty array
        /// makes the pipe device-to-model only.
        /// </summary>
        public abstract string[] ModelProperties { get; }

        /// <summary>
        /// Set once by the registry at registration; it is the pipe's slot in each instrument's
        /// update bit vector.
        /// </summary>
        internal int Index { get; set; }

        internal void InvokeValueChanged(IPlatformHolder root, T property, HearingInstrument instrument)
        {
            NotifyPropertyChangedBase.BeginUpdating();
            try {
                var data = property.Data;
                // BitConverter.ToString throws on null, so a missing payload is logged as an empty
                // byte string instead.
                if (data == null) data = new byte[0];
                logger.Trace("{0} value changed on {1} {2}", property.Platform.Device.UUID, property.GetType().Name, (BitConverter.ToString(data)));
                root.LookupProperty(property.GetType())?.ValueChanged();
                ValueChanged(property, instrument);
            } catch (Exception ex) {
                logger.Error(ex, "InvokeValueChanged {0} exception", ex.GetType().Name);
            } finally {
                // Runs in finally so every BeginUpdating is matched by an EndUpdating even when
                // the model update throws.
                NotifyPropertyChangedBase.EndUpdating();
            }
        }

        /// <summary>
        /// Returns void, so a reflective caller gets control back at the first await and cannot
        /// wait for the write; errors surface only through the catch below.
        /// </summary>
        internal async void InvokeApplyValue(IHIPlatform platform, HearingInstrument instrument)
        {
            try {
                var property = await platform.Get<T>();
                logger.Trace("{0} apply on {1} {2}", property.Platform.Device.UUID, property.GetType().Name, property.Data);
                await ApplyValue(property, instrument);
            } catch (Exception ex) {
                logger.Error(ex, "InvokeApplyValue {0}", ex.GetType().Name);
            }
        }
    }
}

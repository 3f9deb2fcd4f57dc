/*
 * Base for pipes that each carry one BLE property type T to and from the HearingInstrument model.
 * Subclasses supply the two conversions; the internal Invoke wrappers add tracing and catch and
 * log every exception. Device-to-model updates also run inside a BeginUpdating/EndUpdating pair
 * and first notify the matching holder in the property tree.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BLE.HI;
using Common;
using Common.Logging;

namespace Model
{
	public abstract class HIPlatformInstrumentPipe<T> where T : class, IHIProperty
	{
		static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformInstrumentPipe<T>>();

		public abstract void ValueChanged(T property, HearingInstrument instrument);

		public abstract Task ApplyValue(T property, HearingInstrument instrument);

		public abstract string[] ModelProperties { get; }

		internal int Index { get; set; }

		public virtual Type[] InstrumentProperties => new[] { typeof(T) };

		internal void InvokeValueChanged(IPlatformHolder root, T property, HearingInstrument instrument)
		{
			NotifyPropertyChangedBase.BeginUpdating();

			try
			{
				var data = property.Data;
				if (data == null)
					data = new byte[] { };
				logger.Trace($"{property.Platform.Device.UUID} value changed on {property.GetType().Name} {data}");
				// The holder for this property type is notified before the model is updated.
				root.LookupProperty(property.GetType())?.ValueChanged();
				ValueChanged(property, instrument);

			}
			catch (Exception e)
			{
				logger.Error(e, $"InvokeValueChanged {e.GetType().Name} exception");
			}
			finally
			{
				// EndUpdating runs even after an exception, so each BeginUpdating stays paired.
				NotifyPropertyChangedBase.EndUpdating();
			}
		}

		/// <summary>
		/// As async void, this gives callers no task; a failure, including one from Get&lt;T&gt;,
		/// only reaches the error log.
		/// </summary>
		internal async void InvokeApplyValue(IHIPlatform platform, HearingInstrument instrument)
		{
			try
			{
				var property = await platform.Get<T>();
				logger.Trace($"{property.Platform.Device.UUID} apply on {property.GetType().Name} {property.Data}");
				await ApplyValue(property, instrument);
			}
			catch (Exception e)
			{
				logger.Error(e, $"InvokeApplyValue {e.GetType().Name}");
			}
		}
	}
}

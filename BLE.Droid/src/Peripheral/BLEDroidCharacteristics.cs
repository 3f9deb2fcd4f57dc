using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Common.Logging;

namespace BLE.Droid.Peripheral
{
	/// <summary>
	/// A characteristic of a discovered service. Reads, writes and notification switches run
	/// through the manager's queue; the manager's GATT callbacks finish them in the order they
	/// were queued (ReadCompleted/ReadFailed, WriteCompleted/WriteFailed).
	/// </summary>
	internal class BLEDroidCharacteristics : IBLECharacteristics
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<BLEDroidCharacteristics>();

		/// <summary>
		/// The client characteristic configuration descriptor, which switches notifications.
		/// </summary>
		static readonly Java.Util.UUID ClientCharacteristicConfiguration = Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

		readonly BLEDroidDevice _device;
		readonly BluetoothGattCharacteristic _characteristic;
		readonly Queue<TaskCompletionSource<BLEStatusCode>> _reads = new Queue<TaskCompletionSource<BLEStatusCode>>();
		readonly Queue<TaskCompletionSource<BLEStatusCode>> _writes = new Queue<TaskCompletionSource<BLEStatusCode>>();
		byte[] _data;
		CharacteristicChanged _changed;

		public BLEDroidCharacteristics(BLEDroidDevice device, IBLEService service, BluetoothGattCharacteristic characteristic)
		{
			_device = device;
			_characteristic = characteristic;
			Service = service;
			UUID = Guid.Parse(characteristic.Uuid.ToString());
			Name = UUID.ToString();
			Properties = (BLEProperty)(int)characteristic.Properties;
			Descriptors = characteristic.Descriptors
				.Select(d => (IBLEDescriptor)new BLEDescriptor(Guid.Parse(d.Uuid.ToString())))
				.ToList();
		}

		public IBLEService Service { get; }

		public Guid UUID { get; }

		public string Name { get; }

		public BLEProperty Properties { get; }

		public List<IBLEDescriptor> Descriptors { get; }

		/// <summary>
		/// The last value read or notified; setting it tells the listeners.
		/// </summary>
		public byte[] Data
		{
			get { return _data; }
			internal set
			{
				_data = value;
				_changed?.Invoke(this);
			}
		}

		/// <summary>
		/// The first listener switches the device's notifications (or indications) on; when the
		/// last one leaves they are switched off.
		/// </summary>
		public event CharacteristicChanged OnCharacteristicChanged
		{
			add
			{
				bool first = _changed == null;
				_changed += value;
				if (first && _changed != null)
				{
					SetNotification(true);
				}
			}
			remove
			{
				bool had = _changed != null;
				_changed -= value;
				if (had && _changed == null)
				{
					SetNotification(false);
				}
			}
		}

		private void SetNotification(bool enable)
		{
			bool notify = Properties.HasFlag(BLEProperty.Notify);
			if (!notify && !Properties.HasFlag(BLEProperty.Indicate))
			{
				return;
			}

			byte[] value = !enable ? BluetoothGattDescriptor.DisableNotificationValue
				: notify ? BluetoothGattDescriptor.EnableNotificationValue : BluetoothGattDescriptor.EnableIndicationValue;
			_device.Enqueue(gatt => {
				var configuration = _characteristic.GetDescriptor(ClientCharacteristicConfiguration);
				return configuration != null
					&& gatt.SetCharacteristicNotification(_characteristic, enable)
					&& configuration.SetValue(value)
					&& gatt.WriteDescriptor(configuration);
			}, () => logger.Warn("{0} notifications not switched {1}", UUID, enable ? "on" : "off"), "SetNotification " + UUID);
		}

		public Task<BLEStatusCode> Read()
		{
			var read = Pending(_reads);
			_device.Enqueue(gatt => gatt.ReadCharacteristic(_characteristic), ReadFailed, "Read " + UUID);
			return read;
		}

		public Task<BLEStatusCode> Write(byte[] data, bool reliable = false)
		{
			return Write(() => data, reliable);
		}

		/// <summary>
		/// The bytes are taken from the source when the write starts. Android's reliable writes
		/// need a transaction that the manager's queue does not run, so every write is a plain one.
		/// </summary>
		public Task<BLEStatusCode> Write(DataToWrite dateSource, bool reliable = false)
		{
			var write = Pending(_writes);
			_device.Enqueue(gatt => _characteristic.SetValue(dateSource()) && gatt.WriteCharacteristic(_characteristic), WriteFailed, "Write " + UUID);
			return write;
		}

		public Task<List<IBLEDescriptor>> DiscoverDescriptors()
		{
			return Task.FromResult(Descriptors);
		}

		internal void ReadCompleted(byte[] data)
		{
			Data = data;
			Finish(_reads, BLEStatusCode.SUCCESS);
		}

		internal void ReadFailed()
		{
			Finish(_reads, BLEStatusCode.FAILED);
		}

		internal void WriteCompleted()
		{
			Finish(_writes, BLEStatusCode.SUCCESS);
		}

		internal void WriteFailed()
		{
			Finish(_writes, BLEStatusCode.FAILED);
		}

		/// <summary>
		/// The link is gone: every read and write still waiting fails.
		/// </summary>
		internal void Cancel()
		{
			while (Finish(_reads, BLEStatusCode.FAILED) || Finish(_writes, BLEStatusCode.FAILED))
			{
			}
		}

		private static Task<BLEStatusCode> Pending(Queue<TaskCompletionSource<BLEStatusCode>> queue)
		{
			var pending = new TaskCompletionSource<BLEStatusCode>(TaskCreationOptions.RunContinuationsAsynchronously);
			lock (queue)
			{
				queue.Enqueue(pending);
			}
			return pending.Task;
		}

		private static bool Finish(Queue<TaskCompletionSource<BLEStatusCode>> queue, BLEStatusCode status)
		{
			TaskCompletionSource<BLEStatusCode> pending;
			lock (queue)
			{
				if (queue.Count == 0)
				{
					return false;
				}
				pending = queue.Dequeue();
			}
			pending.TrySetResult(status);
			return true;
		}
	}
}

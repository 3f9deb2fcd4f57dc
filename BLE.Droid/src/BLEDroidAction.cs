using System;
using BLE.Droid.Peripheral;

namespace BLE.Droid
{
	/// <summary>
	/// One GATT operation of a device, waiting in the manager's queue. Start runs it; the GATT
	/// callback that answers it leads to Completed.
	/// </summary>
	internal class BLEDroidAction
	{
		internal readonly BLEDroidDevice device;
		private readonly Action _action;
		private readonly string _name;
		private bool _completed;

		public BLEDroidAction(BLEDroidDevice device, Action action, string name)
		{
			this.device = device;
			_action = action;
			_name = name;
		}

		public bool IsStarted { get; private set; }

		public void Start()
		{
			IsStarted = true;
			_action();
		}

		public void Completed()
		{
			_completed = true;
		}

		public override string ToString()
		{
			return string.Format("{0} on {1} ({2})", _name, device.UUID, _completed ? "completed" : IsStarted ? "running" : "waiting");
		}
	}
}

using System;
using System.Linq;
using Common;
using Model.Auracast.DataModels;

namespace Model.Accessories
{
    /// <summary>
    /// A stream source stored in one program slot of a hearing instrument.
    /// </summary>
    public class StreamSource : IStreamSource
    {
        /// <summary>
        /// Index of the program where this source is stored.
        /// </summary>
        public int ProgramSlot { get; set; }

        /// <summary>
        /// Associated latest (for a particular program slot) Auracast Instance
        /// </summary>
        public AuracastStream AuracastStream { get; set; }

        /// <summary>
        /// Determined by the accessory name or the name set by the user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Should be unique across all streamers.
        /// </summary>
        public byte[] BluetoothAddress { get; set; }

        /// <summary>
        /// Configured by the user.
        /// </summary>
        public bool IsAutoStreamEnabled { get; set; }

		/// <summary>
		/// Received from the device.
		/// </summary>
        public bool IsAvailable { get; set; }

		/// <summary>
		/// Unique id on a per user account basis.
		/// </summary>
		public byte[] BondedSerialNumber { get; set; }

        /// <summary>
        /// Categ of the streamer.
        /// </summary>
        public ProgramCategory Category { get; set; }

        /// <summary>
        /// A plain backing field with no logic in the getter or setter.
        /// </summary>
        ProgramAccessoryType _ProximityAccessoryCategory;
        public ProgramAccessoryType ProximityAccessoryCategory
        {
            get { return _ProximityAccessoryCategory; }
            set { _ProximityAccessoryCategory = value; }
        }

        /// <summary>
        /// Direct Streamer = Category is DeviceAccessType0, DeviceAccessType1 or DeviceAccessType2
        /// </summary>
        public bool IsSasStreamer
        {
            get
            {
                // The result depends only on Category. Adding a new direct-streamer category means
                // adding a case here, otherwise it reports false.
                switch (this.Category)
                {
                    case ProgramCategory.DeviceAccessType0:
                    case ProgramCategory.DeviceAccessType1:
                    case ProgramCategory.DeviceAccessType2:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Null if not known.
        /// </summary>
        public bool? HasBattery { get; set; }

        /// <summary>
        /// Has no meaning if Battery is null.
        /// </summary>
        public int BatteryLevel { get; set; }
    }
}

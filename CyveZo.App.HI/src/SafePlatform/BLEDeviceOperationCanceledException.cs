namespace CyveZo.App.HI.SafePlatform
{
    using CyveZo.App.BLE;

    /// <summary>
    /// Excpetion thrown when a BLE operation was cancelled.
    /// </summary>
    public class BLEDeviceOperationCanceledException : BLEDeviceException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BLEDeviceOperationCanceledException"/> class.
        /// </summary>
        public BLEDeviceOperationCanceledException(IBLEDevice device)
            : base(device)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BLEDeviceOperationCanceledException"/> class.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        public BLEDeviceOperationCanceledException(IBLEDevice device, string message)
            : base(device, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BLEDeviceOperationCanceledException"/> class.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// <param name="innerException">
        /// The inner Exception
        /// </param>
        public BLEDeviceOperationCanceledException(IBLEDevice device, string message, System.Exception innerException)
            : base(device, message, innerException)
        {
        }
    }
}

namespace CyveZo.App.HI
{
    using CyveZo.App.BLE;

    /// <summary>
    /// Excpetion thrown when a BLE operation timeout happens.
    /// </summary>
    public class TimeoutBLEException : BLEDeviceException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeoutBLEException"/> class.
        /// </summary>
        public TimeoutBLEException(IBLEDevice device) : base(device)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeoutBLEException"/> class.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        public TimeoutBLEException(IBLEDevice device, string message) : base(device, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeoutBLEException"/> class.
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
        public TimeoutBLEException(IBLEDevice device, string message, System.Exception innerException) : base(device, message, innerException)
        {
        }
    }
}

/*
 * Runs the firmware update protocol that both transports share, with the accessory driving the
 * transfer. Start checks the package, negotiates the MTU, subscribes to the owner's status
 * notifications and sends the certificate with the chunk count appended. After that, each status
 * notification requests a chunk by id, reports success or reports an error, and the matching
 * handler sends that chunk or raises Completed. Subclasses supply only the byte transport, through
 * SendCertificateData and SendImageData. Stop and Dispose unsubscribe, so later notifications no
 * longer reach the handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BLE;
using CyveZo.App.Accessory.Enums;
using CyveZo.App.Accessory.Extensions;
using Common.Logging;
using Common.Extensions;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Parameters;

namespace CyveZo.App.Accessory.FirmwareUpdate {
    public abstract class BaseAccessoryFirmwareUpdate : IDisposable
    {
        protected static readonly ILogger Logger = LogProvider.LogManager.GetLogger<BaseAccessoryFirmwareUpdate>();
        /// <summary>
        /// Values of the first byte of a status notification.
        /// </summary>
        private enum NextChunkResponse
        {
            SUCCESS = 0x0,
            ERROR = 0x1,
            CHUNKID = 0x2
        }
        protected Device.AccessoryDevice _owner;

        private FirmwareUpdatePackageData _firmwarePackage = null;

        protected int _mtu;

        /// <summary>
        /// Once this is set, both Terminate methods return without logging or raising Completed.
        /// </summary>
        private bool _isStopped = false;

        /// <summary>
        /// Id of the last chunk that was sent successfully; it feeds the progress fraction.
        /// </summary>
        private ushort _currentChunkId = 0;

        private bool _isCertificateDelivered = false;
        private bool _isAcknowledgementReceived = false;
        public event EventHandler<bool> Completed;
        public event EventHandler<float> Progress;

        public abstract BleProtocol BleProtocol { get; }

        public BaseAccessoryFirmwareUpdate(Device.AccessoryDevice owner) {
            _owner = owner;
        }

        public async Task Start(FirmwareUpdatePackageData firmwarePackage) {
            // Signing Public Key.
            var mod = new BigInteger(1, new byte[] { 0x00 /* placeholder: signing key modulus */ });
            var exp = new BigInteger(1, new byte[] { 0x01, 0x00, 0x01 });

            // BigInteger(1, ...) reads each byte array as an unsigned big-endian magnitude. The
            // key is built as a public key and stored on a static helper, so every updater shares
            // it.
            EncryptDecrptHelpers.RfuSigningKey = new RsaKeyParameters(false, mod, exp);

            // An invalid package ends the run through TerminateWithError before any MTU request or
            // subscription happens.
            if (!firmwarePackage.IsRFUPackageDataValid()) {
                TerminateWithError("RFU package data is not valid");
                return;
            }

            _isStopped = false;
            _isCertificateDelivered = false;
            _isAcknowledgementReceived = false;
            _firmwarePackage = firmwarePackage;

            // Initialize sits outside the try block, so its exceptions reach the caller instead of
            // raising Completed with false.
            await Initialize();

            try {
                await SendCertificate();
                _isCertificateDelivered = true;
                // Progress at this point counts the certificate step plus the current chunk id.
                RaiseProgressEvent();
            }
            catch (Exception ex) {
                TerminateWithError(ex.Message);
                return;
            }
        }

        public void Stop() {
            // The flag silences any Terminate call still pending, for example from a chunk send
            // that is in flight.
            _isStopped = true;
            Detach();
        }

        protected virtual async Task Initialize()
        {
			_mtu = await NegotiateMtu();
            Attach();
        }

        private void Attach()
        {
            if (_owner != null)
            {
                // FWU changed event will contain next chunk Id. 
                _owner.OnFwuStatusEPCharacteristicChanged += Owner_OnFwuStatusEPCharacteristicChanged;
            }
        }
        private void Detach()
        {
            if (_owner != null)
            {
                // FWU changed event will contain next chunk Id. 
                _owner.OnFwuStatusEPCharacteristicChanged -= Owner_OnFwuStatusEPCharacteristicChanged;
            }
        }
        public async Task<int> NegotiateMtu()
        {
            // Asks the device for an MTU of 512 and returns what it grants as an int.
            var result = (int) await _owner.BleDevice.RequestMTU(512);
            Logger.Debug($"MTU result: {result}");
            return result;
        }
		
        protected void TerminateWithSuccess() {
            if (_isStopped)
            {
                return;
            }
            
            Logger.Info("TerminateWithSuccess");

            Detach();
            // This progress report includes the acknowledgement step and is raised just before
            // Completed with true.
            RaiseProgressEvent();

            Completed?.Invoke(this, true);
        }

        protected void TerminateWithError(string errorDescription) {
            if (_isStopped)
            {
                return;
            }
            
            Logger.Error("TerminateWithError: " + errorDescription);

            Detach();
            Completed?.Invoke(this, false);
        }

        protected void TerminateWithUnexpectedStatusFormatError(byte[] msgData) {
            TerminateWithError($"Unexpected status format, msgData={msgData}");
        }

        protected void TerminateWithErrorStatusReceivedFromDevice(byte[] msgData) {
            TerminateWithError($"Error status received from device, msgData={msgData}");
        }
        
        protected virtual void Owner_OnFwuStatusEPCharacteristicChanged(IBLECharacteristics characteristics) {
            var msgData = characteristics.Data;

            Logger.Debug("OnFwuStatusEPCharacteristicChanged, data = {0}", msgData == null ? "null" : BitConverter.ToString(msgData));

            // An empty or missing payload has no status byte, so it ends the update.
            if (msgData == null || msgData.Length == 0) {
                TerminateWithUnexpectedStatusFormatError(msgData);
                return;
            }

            switch ((NextChunkResponse)msgData[0]) {
                case NextChunkResponse.SUCCESS:
                    _isAcknowledgementReceived = true;
                    TerminateWithSuccess();
                    break;

                case NextChunkResponse.ERROR:
                    TerminateWithErrorStatusReceivedFromDevice(msgData);
                    break;

                case NextChunkResponse.CHUNKID:
                    // The chunk send is not awaited, so the notification handler returns at once.
                    // Failures inside the send are caught there and end the update, and anything
                    // left over is logged by the extension.
                    HandleNextChunkMessage(msgData).FireAndForgetSafeAsync();
                    break;

                default:
                    // Any unknown status byte ends the update with an error.
                    TerminateWithUnexpectedStatusFormatError(msgData);
                    break;
            }            
        }
        
        private async Task SendCertificate() {
            Logger.Trace("SendCertificate");
			
            var cert = _firmwarePackage.FirmwareData.FirmwareCertificate.GetBytesFromBase64EncodedString();
            // The chunk count is appended as two bytes from BitConverter, in platform byte order.
            // With ten chunks on a little-endian platform, 0A 00 follows the certificate bytes.
            var chunkCount = BitConverter.GetBytes((ushort)_firmwarePackage.FirmwareData.FirmwareChunks.Count);
            var packet = Combine(cert, chunkCount);
            await SendCertificateData(packet);
        }
        
        private async Task HandleNextChunkMessage(byte[] msgData) {
            //Info: 1 byte for error, 2 bytes for chunk Id
            if (msgData == null || msgData.Length < 3) {
                TerminateWithUnexpectedStatusFormatError(msgData);
                return;
            }

            // Bytes 1 and 2 hold the requested chunk id in platform byte order; on a little-endian
            // platform, 02 05 00 requests chunk 5.
            var nextChunkId = BitConverter.ToUInt16(msgData, 1);
            Logger.Debug("HandleNextChunkMessage: nextChunkId={0}", nextChunkId);

            try {
                Logger.Debug("Sending chunk {0}", nextChunkId);
                await SendChunk(nextChunkId);
                // The current id advances only after the send completes, so a failed send leaves
                // progress unchanged.
                _currentChunkId = nextChunkId;
                RaiseProgressEvent();
            }
            catch (Exception ex) {
                TerminateWithError(ex.Message);
                return;
            }
        }
        
        private async Task SendChunk(ushort chunkId) {
            Logger.Debug("SendChunk, chunkId={0} of {1}", chunkId, _firmwarePackage.FirmwareData.FirmwareChunks.Count);
            var chunkOffset = BitConverter.GetBytes((uint) 0);
            // Chunks are matched where DestinationAddress equals the requested id. A missing chunk
            // throws below, and more than one match makes SingleOrDefault throw.
            var chunk = _firmwarePackage.FirmwareData.FirmwareChunks.SingleOrDefault(c => c.DestinationAddress == chunkId);
            if (chunk == null)
            {
                throw new Exception($"Chunk with Id={chunkId} not found");
            }
            var chunkData = chunk.Data;

            var chunkSize = BitConverter.GetBytes((short) chunkData.Length);
            // The packet is a two-byte length, then a four-byte offset that is always zero, then
            // the chunk bytes. On a little-endian platform, a 300-byte chunk starts with 2C 01 00
            // 00 00 00.
            var packet = Combine(chunkSize, chunkOffset, chunkData);
            await SendImageData(packet);
        }
				
        private byte[] Combine(params byte[][] arrays) {
            // Allocates the total length first, then copies each array in argument order at the
            // running offset.
            var rv = new byte[arrays.Sum(a => a.Length)];
            var offset = 0;
            foreach (byte[] array in arrays) {
                System.Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                offset += array.Length;
            }
            return rv;
        }

        private void RaiseProgressEvent() {
            Progress?.Invoke(this, CalculateProgress());
        }

        private float CalculateProgress() {
            // Example: with 8 chunks the total is 10, so after the certificate and chunk 4,
            // progress is (4 + 1) / 10 = 0.5.
            var totalCount = 1 + _firmwarePackage.FirmwareData.FirmwareChunks.Count + 1; // first for certificate, last for Acknowledgement
            var currentIndex = _currentChunkId;
            
            if (_isCertificateDelivered) {
                currentIndex += 1;
            }

            if (_isAcknowledgementReceived) {
                currentIndex += 1;
            }

            float fraction = (float) currentIndex / (float)totalCount;
            // Clamping keeps the value between 0 and 1 even when chunk ids exceed the chunk count.
            return fraction.Clamp(0,1);
        }

        protected bool IsDisposed { get; private set; }       

        protected abstract Task SendCertificateData(byte[] data);
        protected abstract Task SendImageData(byte[] data);

        protected virtual void Dispose(bool disposing) {
            // The flag makes repeated Dispose calls do nothing.
            if (!IsDisposed) {IsDisposed = true;

                // Disconnect feature status EP characteristic change event
                Detach();
                // Detach runs before _owner is cleared because it needs the owner to unsubscribe.
                _owner = null;
                _firmwarePackage = null;
            }
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

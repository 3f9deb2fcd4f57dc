/*
 * Connects the model's AuracastOperation bytes and the Auracast control point property in both
 * directions. ApplyValue sends the model bytes straight to the device. Incoming notifications are
 * routed by their first byte: a FoundSource notification may be one fragment of a longer message
 * and is reassembled in _buffer before it reaches the model, while any other notification is
 * passed on at once. The reassembly fields carry state from one ValueChanged call to the next, so
 * notifications must be handled one at a time and in arrival order.
 */
using Common.Extensions;
using Common.Logging;
using BLE.HI.BaseTypes;
using BLE.HI.GN;
using BLE.HI;
using System;
using System.Buffers.Binary;
using System.Threading.Tasks;
using static Common.Logging.LogProvider;

namespace Model
{
    public class HIAuracastControlPointPipe : HIPlatformInstrumentPipe<GNAuracastControlPoint>
    {
        /// <summary>
        /// Values of the first byte of a control point message. In ValueChanged, FoundSource
        /// selects the multi-fragment path.
        /// </summary>
        private enum AuracastOpcode : byte
        {
            StartScan = 6,
            StopScan = 7,
            ScanAbility = 8,
            Supported = 9,
            FoundSource = 16,
            StreamStatus = 10,
        }

        /// <summary>
        /// Compares the bytes gathered after the opcode with the length announced in the first
        /// fragment: fewer gives OnGoing, equal gives Completed and more gives Invalid.
        /// </summary>
        private enum ResponseStatus
        {
            OnGoing,
            Completed,
            Invalid,
        }

        /// <summary>
        /// _buffer holds the whole first fragment followed by each continuation without its opcode
        /// byte. _expectedSizeExclOpcode is the length read from bytes 1 and 2 of the first
        /// fragment. The two counters appear only in trace logs.
        /// </summary>
        private byte[] _buffer;
        private bool _ongoingResponse;
        private int _expectedSizeExclOpcode;
        private int _processedResponses;
        private int _totalResponses;

        private static readonly ILogger Logger = LogManager.GetLogger<HIAuracastControlPointPipe>();

        #region Overrides

        public override string[] ModelProperties => new[] { "AuracastOperation" };

        public override Task ApplyValue(GNAuracastControlPoint property, HearingInstrument instrument)
        {
            Logger.Trace("ApplyValue: AuracastOperation: {0}", instrument.AuracastOperation.ToValueString());
            return property.SetAuracastOperation(instrument.AuracastOperation);
        }

        /// <summary>
        /// The opcode in byte 0 decides whether the notification can be a fragment (FoundSource) or
        /// is always a complete message (any other opcode).
        /// </summary>
        public override void ValueChanged(GNAuracastControlPoint property, HearingInstrument instrument)
        {
            var response = property.GetAuracastResponse();

            if (response[0] != (byte)AuracastOpcode.FoundSource)
            {
                HandleSingleNotificationValueChanged(response, instrument);
            }
            else
            {
                HandleMultipleNotificationValueChanged(response, instrument);
            }
        }

        /// <summary>
        /// A setter exception is logged and not rethrown. A non-FoundSource notification that
        /// arrives during assembly throws away the partial FoundSource message, so the next
        /// FoundSource notification starts a new assembly.
        /// </summary>
        private void HandleSingleNotificationValueChanged(byte[] response, HearingInstrument instrument)
        {
            try
            {
                instrument.AuracastOperation = response;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception when setting AuracastOperation property");
            }
            Logger.Trace("ValueChanged: AuracastOperation: {0}", response.ToValueString());

            if (_ongoingResponse)
            {
                Logger.Warn("ValueChanged: Unexpected response (waited for an ongoing response): {0}", response.ToValueString());
                ResetOngoingResponse();
            }
        }

        /// <summary>
        /// During assembly, every FoundSource notification is appended as a continuation. Otherwise
        /// it is treated as a first fragment, and its length header sets the target size. The model
        /// receives only a Completed message.
        /// </summary>
        private void HandleMultipleNotificationValueChanged(byte[] response, HearingInstrument instrument)
        {
            if (_ongoingResponse)
            {
                var status = ProcessOngoingResponse(response);
                switch (status)
                {
                    case ResponseStatus.OnGoing:
                        Logger.Trace("ValueChanged: Multiple responses {1}/{2} in progress: {0}", _buffer.ToValueString(), _processedResponses, _totalResponses);
                        return;
                    case ResponseStatus.Completed:
                        Logger.Trace("ValueChanged: Multiple responses {1}/{2} completed: {0}", _buffer.ToValueString(), _processedResponses, _totalResponses);
                        try
                        {
                            instrument.AuracastOperation = _buffer;
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Exception when setting AuracastOperation property");
                        }
                        break;
                    case ResponseStatus.Invalid:
                        var receivedSizeExclOpcode = _buffer.Length - 1;
                        Logger.Warn("ValueChanged: Unexpected response (greater size than expected {1}/{2}): {0}", _buffer.ToValueString(), receivedSizeExclOpcode, _expectedSizeExclOpcode);
                        break;
                }
                // Runs for both Completed and Invalid, so the next FoundSource notification is
                // read as a new first fragment.
                ResetOngoingResponse();
            }
            else
            {
                var status = ProcessResponse(response);
                switch (status)
                {
                    case ResponseStatus.OnGoing:
                        Logger.Trace("ValueChanged: Multiple responses {1}/{2} in progress: {0}", _buffer.ToValueString(), _processedResponses, _totalResponses);
                        break;
                    case ResponseStatus.Completed:
                        // The first fragment already holds the full announced length, so it goes
                        // to the model unchanged. The reset then clears the flag that
                        // ProcessResponse has just set.
                        Logger.Trace("ValueChanged: AuracastOperation: {0}", response.ToValueString());
                        try
                        {
                            instrument.AuracastOperation = response;
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Exception when setting AuracastOperation property");
                        }
                        ResetOngoingResponse();
                        break;
                    case ResponseStatus.Invalid:
                        var receivedSizeExclOpcode = _buffer.Length - 1;
                        Logger.Warn("ValueChanged: Unexpected response (greater size than expected {1}/{2}): {0}", _buffer.ToValueString(), receivedSizeExclOpcode, _expectedSizeExclOpcode);
                        ResetOngoingResponse();
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a 16-bit little-endian length at bytes 1-2 and compares it with the received bytes
        /// after the opcode, which include the length field. Example: a 21-byte notification whose
        /// length reads 50 gives 20 received bytes, totalResponses = ceil(50/20) = 3, and the
        /// status OnGoing. Two more 21-byte and 11-byte fragments add 20 and 10 bytes, giving 40
        /// (OnGoing) and then 50 (Completed). A first fragment longer than announced never enters
        /// the ongoing state and returns Invalid.
        /// </summary>
        private ResponseStatus ProcessResponse(byte[] response)
        {
            _expectedSizeExclOpcode = GetLtvLength(response, 1, 2);
            var receivedSizeExclOpcode = response.Length - 1;
            _buffer = response;

            if (receivedSizeExclOpcode <= _expectedSizeExclOpcode)
            {
                _totalResponses = (int)Math.Ceiling((decimal)_expectedSizeExclOpcode / receivedSizeExclOpcode);
                _processedResponses = 1;
                _ongoingResponse = true;
            }
            return GetResponseStatus();
        }

        /// <summary>
        /// The continuation's first byte is dropped, so _buffer keeps exactly one leading opcode
        /// byte for GetResponseStatus to subtract. Each call allocates a new array of the combined
        /// length.
        /// </summary>
        private ResponseStatus ProcessOngoingResponse(byte[] response)
        {
            // omitting the first byte
            var bufferArray = _buffer;
            var responseArray = response.AsSpan(1).ToArray();
            _buffer = new byte[bufferArray.Length + responseArray.Length];
            Buffer.BlockCopy(bufferArray, 0, _buffer, 0, bufferArray.Length);
            Buffer.BlockCopy(responseArray, 0, _buffer, bufferArray.Length, responseArray.Length);

            _processedResponses++;
            return GetResponseStatus();
        }

        private void ResetOngoingResponse()
        {
            _ongoingResponse = false;
            _expectedSizeExclOpcode = 0;
            _buffer = null;
        }

        private ResponseStatus GetResponseStatus()
        {
            var receivedSize = _buffer.Length - 1;

            if (receivedSize < _expectedSizeExclOpcode)
            {
                return ResponseStatus.OnGoing;
            }
            else if (receivedSize == _expectedSizeExclOpcode)
            {
                return ResponseStatus.Completed;
            }
            else
            {
                return ResponseStatus.Invalid;
            }
        }

        /// <summary>
        /// A lengthSize of 1 reads a single byte. Any other lengthSize reads two bytes as an
        /// unsigned 16-bit value, little-endian unless bigEndian is set. Example: the bytes 0x32
        /// 0x00 give 50 little-endian and 12800 big-endian.
        /// </summary>
        public static int GetLtvLength(byte[] ltvData, int ltvStart, int lengthSize, bool bigEndian = false)
        {
            return lengthSize switch
            {
                1 => ltvData[ltvStart],
                _ => bigEndian ? BinaryPrimitives.ReadUInt16BigEndian(ltvData.AsSpan(ltvStart, lengthSize)) : BinaryPrimitives.ReadUInt16LittleEndian(ltvData.AsSpan(ltvStart, lengthSize))
            };
        }
        #endregion
    }
}

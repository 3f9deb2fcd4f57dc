/*
 * Base class for bindings that copy instrument data from a platform into a HearingInstrument
 * model. Subclasses set the two protected fields first, because every helper here reads
 * _hearingInstrument. Each Apply helper checks its incoming data, writes per-program values
 * through GetProgramForIndex, and raises ongoingModelUpdate only for the duration of that write.
 * Attach and detach are virtual no-ops here. NbOfStandardFeatures sizes standard-feature sets by
 * the instrument's platform.
 */
using System.Threading.Tasks;
using BLE;
using Common;
using Common.Logging;
using BLE.HI;

namespace Model
{
    public abstract class HIPlatformBindingBase : IHIPlatformBinding
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIPlatformBindingBase>();

        protected HearingInstrument _hearingInstrument;
        protected IHIPlatform _hiPlatform = null;
        /// <summary>
        /// True only while one of the Apply helpers below is writing into the instrument.
        /// </summary>
        protected bool ongoingModelUpdate = false;

        /// <summary>
        /// The names HIPlatformFastBinding uses for the two fields above.
        /// </summary>
        protected HearingInstrument hearingInstrument
        {
            get { return _hearingInstrument; }
            set { _hearingInstrument = value; }
        }

        protected IHIPlatform hiPlatform
        {
            get { return _hiPlatform; }
            set { _hiPlatform = value; }
        }

        public abstract BLEAdvertisementPackage CreateBLEAdvertisementPackage();

        public IHearingInstrument HearingInstrument
        {
            get { return _hearingInstrument; }
        }

        public IHIPlatform HIPlatform
        {
            get { return _hiPlatform; }
        }

        public virtual Task AttachHearingInstrumentToHIPlatform(IHearingInstrument hearingInstrumentParam, IHIPlatform hiPlatformParam, bool skipSecurityStatusCheckParam, TrustedBondInformation? trustedBondInformationParam = null)
        {
            return Task.CompletedTask;
        }

        public virtual void DetachHearingInstrumentFromHIPlatform(bool forget)
        {
        }

        /// <summary>
        /// Requires _hearingInstrument to be set; it is read for logging before the RSSI is
        /// applied.
        /// </summary>
        protected void ApplyHearingInstrumentRSSI(int rssi)
        {
            logger.Trace("{0}: ApplyHearingInstrumentRSSI", _hearingInstrument.Side);

            ongoingModelUpdate = true;
            _hearingInstrument.SetRSSI(rssi);
            ongoingModelUpdate = false;
        }

        protected void ApplyProgramIsFitted(BitVector fittedPrograms)
        {
            logger.Trace("{0}: ApplyProgramIsFitted", _hearingInstrument.Side);

            ongoingModelUpdate = true;
            // A null vector or one of the wrong length is logged and dropped, and the fitted state
            // stays unchanged. The flag is still raised and lowered.
            if (fittedPrograms != null && fittedPrograms.FlagCount == HearingGlobals.NbOfHearingInstrumentPrograms)
            {
                _hearingInstrument.ApplyFittedPrograms(fittedPrograms, true);
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramIsFitted - Fitted programs ignored due to invalid data", _hearingInstrument.Side);
            }

            ongoingModelUpdate = false;
        }

        protected void ApplyProgramIsAvailable(BitVector availablePrograms)
        {
            logger.Trace("{0}: ApplyProgramIsAvailable", _hearingInstrument.Side);

            ongoingModelUpdate = true;
            if (availablePrograms != null && availablePrograms.FlagCount == HearingGlobals.NbOfHearingInstrumentPrograms)
            {
                // If the first flag is clear, the whole vector is dropped without a warning.
                // Otherwise every program, including the first, takes its own flag.
                if (availablePrograms[0]) //Program1 is always available if bool[] is provided
                {
                    for (var i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
                    {
                        (_hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program).IsAvailable = availablePrograms[i];
                    }
                }
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramIsAvailable - Available programs ignored due to invalid data", _hearingInstrument.Side);
            }

            ongoingModelUpdate = false;
        }

        protected void ApplyProgramEnvironmentIds(uint[] environmentIds)
        {
            logger.Trace("{0}: ApplyProgramEnvironmentIds", _hearingInstrument.Side);

            ongoingModelUpdate = true;
            // The array is indexed by preset, not by program, and must have exactly one entry per
            // preset. Each program reads the slot that PresetIndexFromProgramIndex gives for its
            // index.
            if (environmentIds != null && environmentIds.Length == HearingGlobals.NbOfHearingInstrumentPresets)
            {
                for (var i = 0; i < HearingGlobals.NbOfHearingInstrumentPrograms; i++)
                {
                    var program = _hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
                    PresetIndex pi = HearingGlobals.PresetIndexFromProgramIndex((ProgramIndex)i);
                    program.NativeEnvironmentId = environmentIds[(int)pi];
                }
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramEnvironmentIds - Program environment ids ignored due to invalid data", _hearingInstrument.Side);
            }

            ongoingModelUpdate = false;
        }

        protected void ApplyProgramInputModes(byte[] inputModes)
        {
            logger.Trace("{0}: ApplyProgramInputModes", _hearingInstrument.Side);

            ongoingModelUpdate = true;
            // There is no length check against the program count: only as many programs as there
            // are bytes get a mode, counting up from index 0.
            if (inputModes != null)
            {
                for (var i = 0; i < inputModes.Length; i++)
                {
                    var program = _hearingInstrument.GetProgramForIndex((ProgramIndex)i) as Program;
                    try
                    {
                        program.InputMode = (ProgramInputMode)inputModes[i];
                    }
                    catch (System.Exception)
                    {
                        // ReSharper disable once RedundantAssignment
                        program.InputMode = ProgramInputMode.NoInputMode;
                    }
                }
            }
            else
            {
                logger.Warn("### {0}: ApplyProgramInputModes - Input modes ignored due to invalid data", _hearingInstrument.Side);
            }

            ongoingModelUpdate = false;
        }

        protected byte NbOfStandardFeatures
        {
            get
            {
                // Palpatine4 and every later platform get 9 slots; earlier platforms get 8. In the
                // demo binding, slot 8 holds impulse noise reduction, so only 9-slot platforms can
                // set it.
                return (byte) (_hearingInstrument.Info.ProductInfo.Platform >= ProductInformationPlatform.Palpatine4 ? 9 : 8);
            }
        }
    }
}

/*
 * Tracks the receiver-in-ear condition of both instruments of the current hearing system and folds
 * it into one system status. Per-side RieStatus objects are first set from the system
 * configuration. Each time an instrument reports new ReceiverInEar data, the data is parsed and
 * its flags set that side's error state. The combined status is then recomputed, and
 * RieStatusChanged and RieDataChanged are raised. When the hearing model switches systems, the
 * PropertyChanged subscriptions move to the new instruments.
 */
using System;
using Common.Logging;
using Gandalf.Classes;
using Model;
using CyveZo;
using CyveZo.App.Tracking;
using CyveZo.XPlatform.HardwareExtensions;
using ReceiverStatus = CyveZo.XPlatform.HardwareExtensions.ReceiverStatus;

namespace Gandalf.ReceiverInEar
{
    public class ReceiverInEarManager : IReceiverInEarManager
    {
        private readonly ITracker _tracker;

        /// <summary>
        /// Replaced by a new object from GetSystemRieStatus on every recomputation, so the previous
        /// snapshot can be compared with the new one.
        /// </summary>
        public RieStatus CurrentRieStatus { get; private set; }
        public event EventHandler<RieStatusChangedEventArgs> RieStatusChanged;
        public event EventHandler<RieDataChangedEventArgs> RieDataChanged;
        public IHearingInstrument HiLeft { get; private set; }
        public IHearingInstrument HiRight { get; private set; }

        /// <summary>
        /// Only InitRieStatus creates these objects; SetRieErrorStatusForInstrument later changes
        /// their ErrorState in place.
        /// </summary>
        public RieStatus LeftRieStatus { get; private set; }
        public RieStatus RightRieStatus { get; private set; }

        private IHearingModel _hearingModel;
        private IHearingSystem _hearingSystem;
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<ReceiverInEarManager>();

        public ReceiverInEarManager(IHearingModel hearingModel, ITracker tracker)
        {
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));

            // InitRieStatus must come before AttachToHearingSystem, because attaching may replay
            // receiver data, and that writes into LeftRieStatus and RightRieStatus.
            InitRieStatus(_hearingModel.CurrentHearingSystem);
            _hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);
        }

        ~ReceiverInEarManager()
        {
            _hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
        }

        /// <summary>
        /// A side that has an instrument starts as Unknown until its first data arrives. A side
        /// without one is Ok, so it cannot drive the combined status to an error. For example,
        /// Bilateral starts Unknown/Unknown, which combines to None/Unknown.
        /// </summary>
        private void InitRieStatus(IHearingSystem hearingSystem)
        {
            switch (hearingSystem.GetHearingSystemConfiguration())
            {
                case HearingSystemConfiguration.None:
                    {
                        LeftRieStatus = new RieStatus(RieErrorSide.Left, RieErrorState.Ok);
                        RightRieStatus = new RieStatus(RieErrorSide.Right, RieErrorState.Ok);
                        break;
                    }

                case HearingSystemConfiguration.OnlyLeft:
                    {
                        LeftRieStatus = new RieStatus(RieErrorSide.Left, RieErrorState.Unknown);
                        RightRieStatus = new RieStatus(RieErrorSide.Right, RieErrorState.Ok);
                        break;
                    }
                    
                case HearingSystemConfiguration.OnlyRight:
                    {
                        LeftRieStatus = new RieStatus(RieErrorSide.Left, RieErrorState.Ok);
                        RightRieStatus = new RieStatus(RieErrorSide.Right, RieErrorState.Unknown);
                        break;
                    }
                     
                case HearingSystemConfiguration.Bilateral:
                    {
                        LeftRieStatus = new RieStatus(RieErrorSide.Left, RieErrorState.Unknown);
                        RightRieStatus = new RieStatus(RieErrorSide.Right, RieErrorState.Unknown);
                        break;
                    }
            }

            // No instrument is passed, so the combined status is recomputed but RieStatusChanged
            // is not raised for this reset.
            UpdateSystemRieErrorStatus();
        }

        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);

            // This runs after AttachToHearingSystem, so the support check reads the new
            // instruments. The side states are reset only in demo mode or when neither new
            // instrument supports receiver-in-ear; otherwise incoming data updates the existing
            // states.
            if (DemoModeHelper.IsInDemoMode || !IsReceiverInEarSupportedByAnySide())
            {
                InitRieStatus(newHearingSystem);
            }
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= OnHiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHiPropertyChanged;
        }

        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {
            _hearingSystem = newHearingSystem;

            HiLeft = _hearingSystem.HILeft;
            HiRight = _hearingSystem.HIRight;

            HiLeft.PropertyChanged += OnHiPropertyChanged;
            HiRight.PropertyChanged += OnHiPropertyChanged;
            // When the system is fully connected, the data each connected instrument already holds
            // is processed now, instead of waiting for its next change.
            if (_hearingSystem.HearingSystemFullyConnected())
            {
                foreach (var hi in _hearingSystem.GetConnectedHearingInstruments())
                    OnReceiverInEarDataChanged(hi);
            }
        }

        private void OnHiPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var hi = sender as HearingInstrument;

            // nameof yields the constant "ReceiverInEar" whatever hi holds.
            if (e.PropertyName == nameof(hi.ReceiverInEar))
            {
                OnReceiverInEarDataChanged(hi);
            }
        }

        /// <summary>
        /// For one report, the steps run in this order: parse, log, update that side, recompute the
        /// combined status, then raise RieDataChanged. So RieStatusChanged, if raised, fires before
        /// RieDataChanged. Every exception is logged and swallowed.
        /// </summary>
        private void OnReceiverInEarDataChanged(IHearingInstrument hearingInstrument)
        {
            // Unsupported instruments are skipped, so their side keeps the state InitRieStatus
            // gave it.
            if (!hearingInstrument.IsReceiverInEarSupported) return;

            try
            {
                // Parse will get the status object and the hi-data from the rie-device
                ReceiverParseResult receiverParseResult = ReceiverDataParser.Parse(hearingInstrument.ReceiverInEar);

                string input = "Status * : \n" + receiverParseResult.Status?.ToString() + "\n* Only valid if receiver is attached.\n\nCurrent Receiver Data : \n" + receiverParseResult.CurrentReceiverData?.ToString() + "\n\nFitted Receiver Data : \n" + receiverParseResult.FittedReceiverData?.ToString();
                logger.Trace("ReceiverInEar Data : {0} \n", input);
                SetRieErrorStatusForInstrument(receiverParseResult.Status, hearingInstrument);
                UpdateSystemRieErrorStatus(hearingInstrument);
                RaiseRieDataChanged(hearingInstrument);
            }
            catch (NotSupportedException e)
            {
                logger.Warn(e, "NotSupportedException caught in OnReceiverInEarDataChanged");
            }
            catch (CrcVerificationException e)
            {
                logger.Error(e, "CrcVerificationException caught in OnReceiverInEarDataChanged");
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception caught in OnReceiverInEarDataChanged");
            }
        }
        
        /// <summary>
        /// Any side other than Left, including an unknown one, writes the right status.
        /// </summary>
        public void SetRieErrorStatusForInstrument(ReceiverStatus receiverStatus, IHearingInstrument hearingInstrument)
        {
            // This is true when any problem is present: detached, CRC invalid, ROM unsupported, or
            // side, power level or receiver type changed. Its negation is passed on, so one
            // problem gives NotOk and only a clean report gives Ok.
            var isStatusOk = !receiverStatus.IsReceiverAttached || !receiverStatus.IsCRCValid || !receiverStatus.IsRomVersionSupported || receiverStatus.IsSideChanged || receiverStatus.IsPowerLevelChanged || receiverStatus.IsReceiverTypeChanged;

            if (hearingInstrument.Side == HearingInstrumentSide.Left)
            {
                LeftRieStatus.ErrorState = BoolToRieState(!isStatusOk);
                return;
            }
            RightRieStatus.ErrorState = BoolToRieState(!isStatusOk);
        }
        
        /// <summary>
        /// The event is raised only when an instrument triggered the update, a previous status
        /// existed, and the state or side changed. Example in a bilateral system: a good left
        /// report gives Ok/Unknown, which is still None/Unknown, so nothing is raised. A following
        /// good right report gives None/Ok and raises the event.
        /// </summary>
        private void UpdateSystemRieErrorStatus(IHearingInstrument hearingInstrument = null)
        {
            var previousRieStatus = CurrentRieStatus;
            CurrentRieStatus = GetSystemRieStatus();

            if (previousRieStatus != null && CurrentRieStatus != null && hearingInstrument != null)
            {
                if (CurrentRieStatus.ErrorState != previousRieStatus.ErrorState || CurrentRieStatus.HiSide != previousRieStatus.HiSide)
                {
                    RaiseRieStatusChanged(hearingInstrument);
                }
            }
        }

        /// <summary>
        /// Both Ok gives Ok, and both NotOk gives NotOk on Both. A single NotOk marks that side
        /// whatever the other side is. Ok paired with Unknown stays Unknown, so Ok needs both sides
        /// confirmed.
        /// </summary>
        private RieStatus GetSystemRieStatus()
        {
            RieErrorState left = LeftRieStatus.ErrorState;
            RieErrorState right = RightRieStatus.ErrorState;

            if (left == RieErrorState.Unknown && right == RieErrorState.Unknown)
            {
                return new RieStatus(RieErrorSide.None, RieErrorState.Unknown);
            }

            if (left == RieErrorState.Ok && right == RieErrorState.Ok)
            {
                return new RieStatus(RieErrorSide.None, RieErrorState.Ok);
            }

            if (left == RieErrorState.NotOk && right == RieErrorState.NotOk)
            {
                return new RieStatus(RieErrorSide.Both, RieErrorState.NotOk);
            }

            if (left == RieErrorState.Ok && right == RieErrorState.Unknown)
            {
                return new RieStatus(RieErrorSide.None, RieErrorState.Unknown);
            }

            if (left == RieErrorState.Unknown && right == RieErrorState.Ok)
            {
                return new RieStatus(RieErrorSide.None, RieErrorState.Unknown);
            }

            if (left == RieErrorState.NotOk && right == RieErrorState.Unknown)
            {
                return new RieStatus(RieErrorSide.Left, RieErrorState.NotOk);
            }

            if (left == RieErrorState.Unknown && right == RieErrorState.NotOk)
            {
                return new RieStatus(RieErrorSide.Right, RieErrorState.NotOk);
            }

            if (left == RieErrorState.NotOk && right == RieErrorState.Ok)
            {
                return new RieStatus(RieErrorSide.Left, RieErrorState.NotOk);
            }

            if (left == RieErrorState.Ok && right == RieErrorState.NotOk)
            {
                return new RieStatus(RieErrorSide.Right, RieErrorState.NotOk);
            }

            // All nine pairings of Ok, NotOk and Unknown return above.
            throw new InvalidOperationException("Unexpected receiver error state combination.");
        }

        private void RaiseRieStatusChanged(IHearingInstrument hearingInstrument)
        {
            logger.Debug("RieStatusChanged, ErrorState = {0}, HiSide = {1}", CurrentRieStatus.ErrorState.ToString(), CurrentRieStatus.HiSide.ToString());
            RieStatusChanged?.Invoke(this, new RieStatusChangedEventArgs(hearingInstrument));
        }

        private void RaiseRieDataChanged(IHearingInstrument hearingInstrument)
        {
            RieDataChanged?.Invoke(this, new RieDataChangedEventArgs(hearingInstrument));
        }

        private RieErrorSide HISideToRieSide(HearingInstrumentSide instrumentSide)
        {
            switch (instrumentSide)
            {
                case HearingInstrumentSide.Left:
                    {
                        return RieErrorSide.Left;
                    }

                case HearingInstrumentSide.Right:
                    {
                        return RieErrorSide.Right;
                    }

                case HearingInstrumentSide.Unknown:
                default:
                    {
                        return RieErrorSide.None;
                    }
            }
        }

        /// <summary>
        /// False maps to NotOk and true to Ok; this never yields Unknown.
        /// </summary>
        public RieErrorState BoolToRieState(bool isOK)
        {
            if (!isOK)
                return RieErrorState.NotOk;
            return RieErrorState.Ok;
        }

        private bool IsReceiverInEarSupportedByAnySide()
        {
            if (HiLeft.IsReceiverInEarSupported || HiRight.IsReceiverInEarSupported)
            {
                return true;
            }
            return false;
        }
    }
}

/*
 * Uploads each hearing instrument's receiver-in-ear data to the cloud when it differs from the
 * last value uploaded successfully for that side. Instrument state, RIE data, cloud availability
 * and network events all lead to UpdateCloudAsync, for one instrument or for left and then right.
 * Per-side sending and pending flags allow one pass per side at a time: a call during a pass only
 * marks the side pending, and a pass that ends without a failed upload runs once more if marked.
 * The last uploaded hex string per side is persisted and is cleared when the configuration becomes
 * None.
 */
namespace Gandalf.ReceiverInEar
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Cloud.Extensions;
    using global::Common;
    using global::Common.Logging;
    using static global::Common.Logging.LogProvider;
    using Model;
    using Persistence;
    using CyveZo.XPlatform.HardwareExtensions;

    /// <summary>
    /// Class for keeping track of the state of the RIE on the hearing instruments and
    /// will save the results to the cloud.
    /// </summary>
    public class RieCloudUpdater
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RieCloudUpdater>();

        private readonly Cloud.ICloudManager _cloudManager;
        private readonly IPersistenceManager _persistenceManager;
        private readonly IReceiverInEarManager _receiverInEarManager;
        private readonly IHearingModel _hearingModel;
        private readonly INetworkMonitor _networkMonitor;

        /// <summary>
        /// True while a pass for that side is running; any later call for the side stops at the
        /// start while it is set.
        /// </summary>
        private bool _isSendingLeft;
        private bool _isSendingRight;

        /// <summary>
        /// Set when a call arrives during a pass, and left true after a pass whose upload did not
        /// succeed; each new pass clears it before doing any work.
        /// </summary>
        private bool _isPendingLeft;
        private bool _isPendingRight;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cloudManager">Manager for uploading to the cloud.</param>
        /// <param name="persistenceManager">Manager for saving persisted settings.</param>
        /// <param name="receiverInEarManager">Manager for getting the RIE information.</param>
        /// <param name="hearingModel">Model for getting the connected hearing instruments.</param>
        /// <param name="networkMonitor">Component for getting information if the device has network connection.</param>
        public RieCloudUpdater(Cloud.ICloudManager cloudManager, IPersistenceManager persistenceManager, IReceiverInEarManager receiverInEarManager,
            IHearingModel hearingModel, INetworkMonitor networkMonitor)
        {
            // Every dependency is required because Attach dereferences them at once.
            _cloudManager = cloudManager ?? throw new ArgumentNullException(nameof(cloudManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _receiverInEarManager = receiverInEarManager ?? throw new ArgumentNullException(nameof(receiverInEarManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _networkMonitor = networkMonitor ?? throw new ArgumentNullException(nameof(networkMonitor));

            // Subscribing here means events can start passes as soon as the constructor returns.
            Attach();
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~RieCloudUpdater()
        {
            // Removes the handlers from whatever hearing system, instruments and services the
            // dependencies return at the time the finalizer runs.
            Deattach();
        }


        /// <summary>
        /// Attaches to events needed for RIE.
        /// </summary>
        private void Attach()
        {
            // The instrument handlers go on the HILeft and HIRight of the current system at this
            // moment; instruments that replace them later are not watched.
            _hearingModel.CurrentHearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;

            _hearingModel.CurrentHearingSystem.HILeft.PropertyChanged += HILeft_PropertyChanged;
            _hearingModel.CurrentHearingSystem.HIRight.PropertyChanged += HIRight_PropertyChanged;

            _cloudManager.Consent.CloudAvailabilityChanged += Consent_CloudAvailabilityChanged;
            _receiverInEarManager.RieDataChanged += RieDataChanged;
            _networkMonitor.StatusChanged += NetworkMonitor_StatusChanged;
        }

        /// <summary>
        /// Deattach from events.
        /// </summary>
        private void Deattach()
        {
            _hearingModel.CurrentHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;

            _hearingModel.CurrentHearingSystem.HILeft.PropertyChanged -= HILeft_PropertyChanged;
            _hearingModel.CurrentHearingSystem.HIRight.PropertyChanged -= HIRight_PropertyChanged;

            _cloudManager.Consent.CloudAvailabilityChanged -= Consent_CloudAvailabilityChanged;
            _receiverInEarManager.RieDataChanged -= RieDataChanged;
            _networkMonitor.StatusChanged -= NetworkMonitor_StatusChanged;
        }

        private void NetworkMonitor_StatusChanged(object sender, EventArgs e)
        {
            // Only a change to an available network starts passes, and losing the network does
            // nothing; the task is not awaited, so the handler returns at the first await.
            if (_networkMonitor.IsNetworkAvailable)
            {
                UpdateCloudAsync();
            }
        }

        private void Consent_CloudAvailabilityChanged(object sender, EventArgs e)
        {
            // Any availability change, in either direction, starts a pass for both sides, and the
            // pass itself does not check consent.
            UpdateCloudAsync();
        }

        private void HILeft_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields just "State", so only that property's change notifications get
            // through.
            if (e.PropertyName == nameof(_hearingModel.CurrentHearingSystem.HILeft.State))
            {
                StatePropertyChanged(_hearingModel.CurrentHearingSystem.HILeft);
            }
        }

        private void HIRight_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_hearingModel.CurrentHearingSystem.HIRight.State))
            {
                StatePropertyChanged(_hearingModel.CurrentHearingSystem.HIRight);
            }
        }

        private void StatePropertyChanged(IHearingInstrument hearingInstrument)
        {
            // Only a State change that leaves the instrument Connected starts a pass; a change to
            // any other state does nothing.
            if (hearingInstrument.State == HearingInstrumentState.Connected)
            {
                // This includes when the receiver was attached on a disconnected hearing instrument.
                UpdateCloudAsync(hearingInstrument);
            }
        }

        private async void RieDataChanged(object sender, RieDataChangedEventArgs e)
        {
            // The instrument comes from the event arguments, not from the left or right property.
            await UpdateCloudAsync(e.HearingInstrument);
        }

        private async Task UpdateCloudAsync()
        {
            // Left is finished, including any upload, before right starts.
            await UpdateCloudAsync(_receiverInEarManager.HiLeft);
            await UpdateCloudAsync(_receiverInEarManager.HiRight);
        }

        private async Task UpdateCloudAsync(IHearingInstrument hearingInstrument)
        {
            // Instruments without RIE support are skipped before any flag is touched.
            if (!hearingInstrument.IsReceiverInEarSupported)
            {
                return;
            }

            logger.Debug("{0}: {1}", nameof(UpdateCloudAsync), hearingInstrument.Side);

            // Example: an RIE change arrives while the left upload is being awaited; this marks
            // left pending and returns, and the running pass may start another pass when it ends.
            if (GetIsSending(hearingInstrument.Side))
            {
                SetIsPending(hearingInstrument.Side, true);
                logger.Debug("{0}: {1}, {2}, {3}", nameof(UpdateCloudAsync), hearingInstrument.Side, "Exited", "Is sending");
                return;
            }

            // Sending is set before the connection check, so every return path below has to clear
            // it again, and each one does.
            SetIsSending(hearingInstrument.Side, true);
            // Clearing pending here means that requests made up to this point are covered by this
            // pass.
            SetIsPending(hearingInstrument.Side, false);

            if (hearingInstrument.State != HearingInstrumentState.Connected)
            {
                SetIsSending(hearingInstrument.Side, false);
                logger.Debug("{0}: {1}, {2}, {3}", nameof(UpdateCloudAsync), hearingInstrument.Side, "Exited", "Not connected");
                return;
            }

            // No need to upload if nothing changed. If Gandalf is terminated we can't know for sure if the data is sent or not, but
            // in that case it's cached and it will be sent later even if it is just send again.

            if (EqualsLastSentRieStatus(hearingInstrument))
            {
                SetIsSending(hearingInstrument.Side, false);
                logger.Debug("{0}: {1}, {2}, {3}", nameof(UpdateCloudAsync), hearingInstrument.Side, "Exited", "No change");
                return;
            }

            bool isSentSuccesfully = false;
            // The hex string is taken before the upload is awaited, so the value persisted on
            // success is the data read at the start of this pass.
            var dataAsHexString = DataToHexString(hearingInstrument.ReceiverInEar);
            try
            {
                ReceiverParseResult parseData = ReceiverDataParser.Parse(hearingInstrument.ReceiverInEar);
                // With no current receiver data nothing is uploaded, and isSentSuccesfully stays
                // false.
                if (parseData.CurrentReceiverData == null)
                {
                    logger.Debug("{0}: {1}, {2}", nameof(UpdateCloudAsync), hearingInstrument.Side, "Receiver is not attached => will not update cloud");
                }
                else
                {
                    logger.Debug("{0}: {1}, {2}", nameof(UpdateCloudAsync), hearingInstrument.Side, "Receiver is attached => will update cloud");

                    try
                    {
                        isSentSuccesfully = await _cloudManager.Transducer.SaveTransducerDetailsAsync(parseData, hearingInstrument.ToHIDataModel());
                        if (isSentSuccesfully)
                        {
                            // Only a successful upload is remembered, so a failed one is tried
                            // again on the next trigger even if the data has not changed.
                            _persistenceManager.SetLastSentRieStatus(hearingInstrument.Side, dataAsHexString);
                        }
                    }
                    catch (Exception e)
                    {
                        // Upload exceptions are handled here, so the pass still reaches the
                        // pending check and the flag reset below instead of the outer handlers.
                        logger.Error(e, "Exception thrown in {0}.", nameof(_cloudManager.Transducer.SaveTransducerDetailsAsync));
                    }
                }

                logger.Debug("{0}: {1}, isSentSuccesfully={2}", nameof(UpdateCloudAsync), hearingInstrument.Side, isSentSuccesfully);
                // A rerun is considered after a successful upload or when there was nothing to
                // upload, never after a failed upload, which waits for the next event.
                if (isSentSuccesfully || parseData.CurrentReceiverData == null)
                {
                    // Only invoke again if it has not been sent, but a new value has been pending.
                    if (GetIsPending(hearingInstrument.Side))
                    {
                        SetIsPending(hearingInstrument.Side, false);
                        SetIsSending(hearingInstrument.Side, false);

                        logger.Debug("{0}: {1}, {2}, {3}", nameof(UpdateCloudAsync), hearingInstrument.Side, "Exited", "Done (Pending)");

                        // Not awaited: the new pass runs synchronously up to its first await and
                        // this call then returns, and both flags were cleared first so the new
                        // pass is not turned away as busy.
                        UpdateCloudAsync(hearingInstrument);
                        return;
                    }
                }

                // Example: a failed upload leaves pending true and sending false, and the next
                // pass clears pending at its start.
                SetIsPending(hearingInstrument.Side, !isSentSuccesfully);
                SetIsSending(hearingInstrument.Side, false);
            }
            catch (NotSupportedException e)
            {
                // If the parser throws, these handlers clear the sending flag so that later calls
                // for that side can start a new pass.
                logger.Warn(e, "NotSupportedException caught in {0}", nameof(UpdateCloudAsync));
                SetIsSending(hearingInstrument.Side, false);
            }
            catch (CrcVerificationException e)
            {
                logger.Error(e, "CrcVerificationException caught in {0}", nameof(UpdateCloudAsync));
                SetIsSending(hearingInstrument.Side, false);
            }
            catch (Exception e)
            {
                logger.Error(e, "Exception caught in {0}", nameof(UpdateCloudAsync));
                SetIsSending(hearingInstrument.Side, false);
            }

            // After a caught exception, pending keeps the value it had, because only sending is
            // reset in those handlers.
            logger.Debug("{0}: {1}, {2}, {3}, IsPending={4}", nameof(UpdateCloudAsync), hearingInstrument.Side, "Exited", "Done", GetIsPending(hearingInstrument.Side));
        }

        private bool EqualsLastSentRieStatus(IHearingInstrument hearingInstrument)
        {
            var current = DataToHexString(hearingInstrument.ReceiverInEar);
            var cached = _persistenceManager.GetLastSentRieStatus(hearingInstrument.Side);
            // Equal hex strings mean identical bytes, so an unchanged receiver skips the upload.
            return current == cached;
        }

        private string DataToHexString(byte[] data)
        {
            // BitConverter writes each byte as two uppercase hex digits joined by hyphens, for
            // example bytes 0x01 and 0xAB become "01-AB"; this form is what gets persisted and
            // compared.
            return BitConverter.ToString(data);
        }

        private void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            // Only a change to None clears the stored values, after which earlier uploaded data no
            // longer counts as already sent.
            if (hearingSystemConfiguration == HearingSystemConfiguration.None)
            {
                ClearPersistedValues();
            }
        }

        private void ClearPersistedValues()
        {
            _persistenceManager.SetLastSentRieStatus(HearingInstrumentSide.Left, string.Empty);
            _persistenceManager.SetLastSentRieStatus(HearingInstrumentSide.Right, string.Empty);
        }

        private void SetIsSending(HearingInstrumentSide hearingInstrumentSide, bool isSending)
        {
            // Any side other than Left is kept in the right-hand field, here and in the three
            // accessors below.
            if (hearingInstrumentSide == HearingInstrumentSide.Left)
            {
                _isSendingLeft = isSending;
            }
            else
            {
                _isSendingRight = isSending;
            }
        }

        private bool GetIsSending(HearingInstrumentSide hearingInstrumentSide)
        {
            if (hearingInstrumentSide == HearingInstrumentSide.Left)
            {
                return _isSendingLeft;
            }
            else
            {
                return _isSendingRight;
            }
        }

        private void SetIsPending(HearingInstrumentSide hearingInstrumentSide, bool isPending)
        {
            if (hearingInstrumentSide == HearingInstrumentSide.Left)
            {
                _isPendingLeft = isPending;
            }
            else
            {
                _isPendingRight = isPending;
            }
        }

        private bool GetIsPending(HearingInstrumentSide hearingInstrumentSide)
        {
            if (hearingInstrumentSide == HearingInstrumentSide.Left)
            {
                return _isPendingLeft;
            }
            else
            {
                return _isPendingRight;
            }
        }
    }
}

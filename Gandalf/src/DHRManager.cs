/*
 * Sends device history records for the live hearing system's instruments to the cloud and skips
 * instruments whose last sent record still matches. Sends start at construction, after the app
 * registers in the cloud, and whenever an instrument's State becomes Ready. Every send goes
 * through SendDHRAsync, which holds DHRLock around both the CanSendDHR check and the repository
 * call. Concurrent triggers for the same instrument therefore run one after another, and the
 * second sees the record the first one saved.
 */
using Common;
using Cloud;
using System.Linq;
using System.Threading.Tasks;
 
namespace Gandalf
{
    public class DHRManager : IDHRManager
    {
        private readonly Model.IHearingSystem LiveHearingSystem;
        private readonly ICloudManager CloudManager;
        private readonly IDHRRepository DHRRepository;

        /// <summary>
        /// Held across awaits, so the check, send and save form one step per instrument.
        /// </summary>
        private readonly AsyncLock DHRLock = new AsyncLock();

        public DHRManager
        (
            Model.IHearingModel hearingModel,
            ICloudManager cloudManager,
            IDHRRepository dhrRepository
        )
        {
            LiveHearingSystem = hearingModel.LiveHearingSystem;
            CloudManager = cloudManager;
            DHRRepository = dhrRepository;

            Setup();
        }

        private void Setup()
        {
            AttachToHearingInstrumentsChanges(LiveHearingSystem);

            // Neither this handler nor the call below awaits the returned task, so the constructor
            // returns before the sends finish.
            CloudManager.Register.AppRegisteredInCloud += (sender, e) =>
            {
                SendDHRForConnectedHearingInstruments();
            };

            SendDHRForConnectedHearingInstruments();
        }

        private async Task SendDHRForConnectedHearingInstruments()
        {
            // Each connected instrument gets its own SendDHRAsync call, and the lock makes them
            // run one at a time.
            await Task.WhenAll(
                LiveHearingSystem.GetConnectedHearingInstruments().Select(SendDHRAsync).ToArray()
            );
        }

        public async Task SendDHRAsync(Model.IHearingInstrument hearingInstrument)
        {
            using (await DHRLock.LockAsync())
            {
                if (!CanSendDHR(hearingInstrument))
                {
                    return;
                }

                await DHRRepository.SendDRHData(hearingInstrument);
            }
        }

        public bool CanSendDHR(Model.IHearingInstrument hearingInstrument)
        {
            if (!IsHearingInstrumentReady(hearingInstrument))
            {
                return false;
            }

            if (!CloudManager.Consent.IsRFUConsentGiven)
            {
                return false;
            }

            // Records are matched by UUID, and an instrument with no record is sent.
            var dHRModel = DHRRepository.DHRModelList.FirstOrDefault(x => x.UUID == hearingInstrument.UUID);

            if (dHRModel == null)
            {
                return true;
            }

            // When a record exists, a change in firmware revision or last fitted ID triggers a new
            // send.
            return IsUnknownHearingInstrument(dHRModel, hearingInstrument) ||
                   DidFirmwareChange(dHRModel, hearingInstrument) ||
                   DidLastFittedIDChange(dHRModel, hearingInstrument);
        }

        private bool IsHearingInstrumentReady(Model.IHearingInstrument hearingInstrument)
        {
            return hearingInstrument.State == Model.HearingInstrumentState.Ready;
        }

        private bool IsUnknownHearingInstrument(DHRModel dHRModel, Model.IHearingInstrument hearingInstrument)
        {
            return dHRModel.UUID != hearingInstrument.UUID;
        }

        private bool DidFirmwareChange(DHRModel dHRModel, Model.IHearingInstrument hearingInstrument)
        {
            return dHRModel.Firmware != hearingInstrument.Info.FirmwareRevision;
        }

        private bool DidLastFittedIDChange(DHRModel dHRModel, Model.IHearingInstrument hearingInstrument)
        {
            return dHRModel.LastFittedID != hearingInstrument.LastFittedId;
        }

        private async void HiPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var hi = sender as Model.IHearingInstrument;
            // Only a State change that leaves the instrument Ready triggers a send.
            if (e.PropertyName == "State" && hi.State == Model.HearingInstrumentState.Ready)
            {
                await SendDHRAsync(hi);
            }
        }

        private void AttachToHearingInstrumentsChanges(Model.IHearingSystem newHearingSystem)
        {
            // Subscribes only to the instruments present at construction.
            newHearingSystem.HearingInstruments.ForEach(x => x.PropertyChanged += HiPropertyChanged);
        }
    }
}

/*
 * Registers the mobile app and its connected hearing instruments with the cloud, and keeps that
 * registration in step with local state. PerformRegistration runs the whole flow. It checks the
 * preconditions, fetches initialization info, sets the global flags and validates consent. It then
 * takes one of three paths: new registration, update of an existing one, or nothing changed. Each
 * successful path ends by sending a changed push handle or language and persisting what was sent.
 * The persisted values and a known-device id set, kept in a JSON file, are the baseline that the
 * change checks compare CurrentRegistrationInfo against. ReInitialize restores the flags, the
 * device id and that set from storage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Cloud.Extensions;
using Common;
using Common.ErrorHandling;
using Common.Extensions;
using Common.Logging;
using Model;
using Model.Configuration;
using Model.Consent;
using Persistence;
using CyveZo.XPlatform.CloudAgentMobile;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous;
using CyveZo.XPlatform.CloudAgentMobile.Rendezvous.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Cloud
{
    /// <summary>
    /// Each public flag property raises PropertyChanged only when the new value differs from the
    /// stored one, so assigning the same value again is silent.
    /// </summary>
    internal class CloudRegister : CloudBase, ICloudRegister, INotifyPropertyChanged
    {
        #region private properties

        private IPersistenceManager _persistenceManager => PersistenceManager;
        /// <summary>
        /// HCP-side teleaudiology flag. It is a plain field with no change notification, and only
        /// the patient flag feeds IsTeleAudiologyEnabled.
        /// </summary>
        private bool _isHCPTeleAudiologyEnabled;
        private bool _isPatientTeleAudiologyEnabled;

        #endregion

        #region public properties

        /// <summary>
        /// Id the cloud returned when this device was registered. ReInitialize loads it from
        /// storage, and HandleRegisterNewMobileDevice replaces and stores it.
        /// </summary>
        public string MobileDeviceId
        {
            get
            {
                return _mobileDeviceId;
            }
            private set
            {
                if (value != _mobileDeviceId)
                {
                    _mobileDeviceId = value;
                    RaisePropertyChanged(nameof(MobileDeviceId));
                }
            }
        }

        /// <summary>
        /// Nullable, but UpdateGlobalRosFlags writes false rather than null when no initialization
        /// info is available.
        /// </summary>
        public bool? IsRosEnabled
        {
            get
            {
                return _isRosEnabled;
            }
            private set
            {
                if (value != _isRosEnabled)
                {
                    _isRosEnabled = value;
                    RaisePropertyChanged(nameof(IsRosEnabled));
                }
            }
        }

        public bool? IsRfuEnabledGlobally
        {
            get
            {
                return _isRfuEnabledGlobally;
            }
            private set
            {
                if (value != _isRfuEnabledGlobally)
                {
                    _isRfuEnabledGlobally = value;
                    RaisePropertyChanged(nameof(IsRfuEnabledGlobally));
                }
            }
        }
        
        /// <summary>
        /// Reset to null by ReInitialize. It gets a value only when a registration sees the global
        /// RFU indicator set, and otherwise keeps its previous value.
        /// </summary>
        public bool? IsRfuEnabledForInstruments
        {
            get
            {
                return _isRfuEnabledForInstruments;
            }
            private set
            {
                if (value != _isRfuEnabledForInstruments)
                {
                    _isRfuEnabledForInstruments = value;
                    RaisePropertyChanged(nameof(IsRfuEnabledForInstruments));
                }
            }
        }

        public bool? IsRosEnabledForInstrument
        {
            get
            {
                return _isRosEnabledForInstrument;
            }
            private set
            {
                if (value != _isRosEnabledForInstrument)
                {
                    _isRosEnabledForInstrument = value;
                    RaisePropertyChanged(nameof(IsRosEnabledForInstrument));
                }
            }
        }
        

        /// <summary>
        /// Reports the patient flag only; the HCP flag is tracked and persisted but not exposed
        /// here.
        /// </summary>
        public bool IsTeleAudiologyEnabled
        {
            get
            {
                return IsPatientTeleAudiologyEnabled;
            }
        }

        /// <summary>
        /// The setter raises TeleAudiologyStatusChanged only on a real change, so ConsentNeeded or
        /// ReInitialize writing the same false again fires nothing.
        /// </summary>
        private bool IsPatientTeleAudiologyEnabled
        {
            get
            {
                return _isPatientTeleAudiologyEnabled;
            }
            set
            {
                if (value != _isPatientTeleAudiologyEnabled)
                {
                    _isPatientTeleAudiologyEnabled = value;
                    TeleAudiologyStatusChanged?.Invoke(this, EventArgs.Empty);
                    RaisePropertyChanged(nameof(TeleAudiologyStatusChanged));
                }
            }
        }

        /// <summary>
        /// Compares the app version stored by the last PersistCloudRegistration with the version in
        /// the current registration info.
        /// </summary>
        private bool HasAppVersionChanged => _persistenceManager.getAppVersion(Configuration) != CurrentRegistrationInfo.DeviceInfo.AppVersion;

        /// <summary>
        /// True when any current instrument is unknown or has a new fitting; for example, a stored
        /// last fitted id of 41 and a current id of 42 for one instrument make this true.
        /// </summary>
        private bool HasFittingChanged
        {
            get
            {
                return CurrentRegistrationInfo.HearingInstrumentInfos.Any(i => ShouldUpdateCloud(i.HIIDAsString, i.LastFittedId));
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Raised after a new registration, after an update of an existing one, and when a live
        /// assist call switches teleaudiology on; the unchanged path does not raise it.
        /// </summary>
        public event EventHandler AppRegisteredInCloud;

        public event EventHandler TeleAudiologyStatusChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<CloudRegistrationChangedEventArgs> CloudRegistrationChanged;
        #endregion

        #region methods

        internal CloudRegister(CloudManager manager) : base(manager)
        {
        }

        /// <summary>
        /// Cloud calls from this class require a registered app by default; PerformRegistration
        /// passes NoChecks instead, because it must also run before the first registration exists.
        /// </summary>
        internal override CloudCallChecks DefaultChecks => CloudCallChecks.Registered;

        /// <summary>
        /// Each registration state override lets the base react first, then raises
        /// CloudRegistrationChanged carrying the matching state.
        /// </summary>
        internal override void CloudRegistering()
        {
            base.CloudRegistering();
            CloudRegistrationChanged?.Invoke(this, new CloudRegistrationChangedEventArgs(CloudManagerRegistrationState.Registering));
        }

        internal override void CloudRegistrated()
        {
            base.CloudRegistrated();
            CloudRegistrationChanged?.Invoke(this, new CloudRegistrationChangedEventArgs(CloudManagerRegistrationState.Registered));
        }

        internal override void CloudNotRegistered()
        {
            base.CloudNotRegistered();
            CloudRegistrationChanged?.Invoke(this, new CloudRegistrationChangedEventArgs(CloudManagerRegistrationState.NotRegistered));
        }

        /// <summary>
        /// Checks run in order and stop at the first that fails: build-level cloud switch, demo
        /// mode, then connected instruments. A false result makes PerformRegistration return false
        /// without any cloud call.
        /// </summary>
        private bool CheckIfRegistrationCanBePerformed()
        {
            if (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled)
            {
                Logger.Info("Cloud is disabled for this app build");
                return false;
            }

            if (HearingModel.DemoMode)
            {
                Logger.Info("App is running in Demo mode");
                return false;
            }

            if (!CurrentRegistrationInfo.HasConnectedHearingInstruments)
            {
                Logger.Trace("RegisterAppAsync has no connected HIs");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The HCP query gets a single instrument, left if present and otherwise right, while the
        /// patient query gets both sides. The two cloud queries run concurrently. With only a right
        /// instrument, both queries use it, and the left arguments are null.
        /// </summary>
        private async Task UpdateLiveAssistanceAvailability()
        {
            var leftHiAsHiDataModel = CurrentRegistrationInfo.HearingInstrumentInfos.FirstOrDefault(hi => hi.EarSide == Earside.Left)?.ToHIDataModel();
            var rightHiAsHiDataModel = CurrentRegistrationInfo.HearingInstrumentInfos.FirstOrDefault(hi => hi.EarSide == Earside.Right)?.ToHIDataModel();

            var firstHiAsHiDataModel = leftHiAsHiDataModel ?? rightHiAsHiDataModel;
            var agent = await GetCloudAgent();

            await Task.WhenAll(
                UpdateHCPTeleAudiologyEnabled(agent, firstHiAsHiDataModel),
                UpdatePatientTeleAudiologyEnabled(agent, rightHiAsHiDataModel, leftHiAsHiDataModel)
            );
        }

        private async Task UpdateHCPTeleAudiologyEnabled(ICloudAgent agent, HearingInstrumentDataModel firstHiAsHiDataModel)
        {
            _isHCPTeleAudiologyEnabled = await agent.IsTeleAudiologyEnabled(firstHiAsHiDataModel);
        }

        /// <summary>
        /// Patient teleaudiology is on when at least one returned instrument reports LA enabled; an
        /// empty result list turns it off.
        /// </summary>
        private async Task UpdatePatientTeleAudiologyEnabled(ICloudAgent agent, HearingInstrumentDataModel right, HearingInstrumentDataModel left)
        {
            var result = await agent.GetLiveAssistanceStatusAsync(right?.HIID, right?.BTAddress, left?.HIID, left?.BTAddress);

            IsPatientTeleAudiologyEnabled = result.HIs.Any(hi => hi.IsLAEnabled);
        }

        /// <summary>
        /// BitConverter.ToString writes the bytes as hyphen-separated hex pairs, so bytes 0x0A and
        /// 0xFF become "0A-FF". That string is matched against the stored known ids.
        /// </summary>
        internal bool IsHearingInstrumentKnown(byte[] hiid)
        {
            return _knownDevicesIds.Contains(BitConverter.ToString(hiid));
        }

        /// <summary>
        /// Fills a missing push handle from storage first. If the handle is still null or empty, it
        /// becomes the no-handle constant, so the handle is never empty afterwards. For example, a
        /// null current handle with "" stored becomes "" and then the constant.
        /// </summary>
        internal void AdjustCurrentRegistrationInfo()
        {
            if (CurrentRegistrationInfo.DeviceInfo.PNSHandle == null)
            {
                CurrentRegistrationInfo.DeviceInfo.PNSHandle = _persistenceManager.GetPNSHandle(Configuration);
                Logger.Trace("Current registration info reuses previous PNS handle {0}", CurrentRegistrationInfo.DeviceInfo.PNSHandle ?? "none");
            }

            if (string.IsNullOrEmpty(CurrentRegistrationInfo.DeviceInfo.PNSHandle))
            {
                Logger.Trace("Current registration info is set to no PNS token");
                CurrentRegistrationInfo.DeviceInfo.PNSHandle = PushTokenNoHandle;
            }
        }

        /// <summary>
        /// Runs the registration flow as one cloud call. Returns false when a precondition or a
        /// connection check fails, and true when a path completes. A consent problem or a failed
        /// instrument update throws instead of returning false.
        /// </summary>
        public Task<bool> PerformRegistration()
        {
            return InvokeCloudCall(async () =>
            {
                // Captured before any cloud work so the later branch choice uses the state at
                // entry.
                var newRegistration = !IsRegistered;

                if (!CheckIfRegistrationCanBePerformed())
                    return false;

                // Initialization info is fetched first because it carries both the global flags
                // and the consent record checked next.
                MobileInitializationInfo info = await GetInitializationInfo();

                // The flags are updated even when the consent check that follows throws.
                UpdateGlobalRosFlags(info);

                await CheckConsentIsValidBeforeAttemptingRegistrationAsync(info);

                // A new registration goes first; an existing one is updated only when the app
                // version or any instrument's fitting differs from the persisted baseline.
                if (newRegistration)
                {
                    if(await HandleNewRegistration() == false)
                        return false;
                }
                else if (HasAppVersionChanged || HasFittingChanged)
                {
                    if (await UpdateExistingRegistration() == false)
                        return false;
                }
                else
                {
                    // Nothing relevant changed, so only availability, fitting rating, push handle
                    // and language are refreshed; last fitted ids are not rewritten.
                    await UpdateLiveAssistanceAvailability();
                    await _manager._cloudFR.GetFittingRatingAsync();
                    // A new push handle or language still goes to the cloud before it is stored.
                    await HandlePnsHandle();
                    await HandleLanguage();
                    PersistCloudRegistration();
                    return true;
                }

                await HandlePnsHandle();
                await HandleLanguage();
                // Reached only after a new registration or an update of an existing one has
                // succeeded; the unchanged path returns early above and skips this cloud call.
                await HandleRegisterOtherIdChanged();
                PersistCloudRegistration();

                return true;
            }, CloudCallChecks.NoChecks);
        }

        /// <summary>
        /// Throws unless consent exists, has no new version and is Accepted or Renewed. A new
        /// version wins over any status. Expired without a new version throws Expired. Every other
        /// status throws CloudException. The consent status is passed on to the consent handler
        /// before this decision.
        /// </summary>
        private async Task CheckConsentIsValidBeforeAttemptingRegistrationAsync(MobileInitializationInfo initializationInfo)
        {
            if (initializationInfo?.Consent == null)
            {
                Logger.Trace("No consent found");
                throw new ConsentException(ConsentState.NotFound);
            }

            await _manager._cloudConsent.UpdateConsentStatusAsync(initializationInfo.Consent);

            if (!initializationInfo.Consent.IsNewVersionAvailable && initializationInfo.Consent.Status is ConsentStatus.Accepted or ConsentStatus.Renewed)
            {
                Logger.Trace("Consent is up to date and accepted");
            }
            else if (!initializationInfo.Consent.IsNewVersionAvailable && initializationInfo.Consent.Status == ConsentStatus.Expired)
            {
                Logger.Trace("Consent is expired and needs to be renewed before registration can be performed");
                throw new ConsentException(ConsentState.Expired);
            }
            else if(initializationInfo.Consent.IsNewVersionAvailable)
            {
                Logger.Trace("New Consent version available which needs to be accepted before registration can be performed");
                throw new ConsentException(ConsentState.NewVersionAvailable);
            }
            else
            {
                throw new CloudException($"Consent ID {initializationInfo.Consent.ConsentID} is {$"{initializationInfo.Consent.Status}, "}" +
                                         $"and no new version is available. Registration cannot be performed.");
            }
        }

        /// <summary>
        /// Updates the instruments first and then the device record. HasAppVersionChanged is read
        /// again here, and only PersistCloudRegistration moves its baseline. Storing the last
        /// fitted ids keeps HasFittingChanged from staying true on the next run.
        /// </summary>
        private async Task<bool> UpdateExistingRegistration()
        {
            if (HasFittingChanged)
            {
                await UpdateRegistrationWithChangedHiInformation();
            }

            if (HasAppVersionChanged)
            {
                if (await UpdateMobileDeviceRegistration() == false)
                    return false;
            }

            await UpdateLiveAssistanceAvailability();
            await _manager._cloudFR.GetFittingRatingAsync();
            PersistCloudRegistration(storeLastFittedId: true);
            Logger.Trace("Mobile Device registration updated");

            AppRegisteredInCloud?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// With no initialization info, both global flags become false. The per-instrument flags
        /// are read only when the matching global flag is true. For example, a global RFU indicator
        /// of false leaves IsRfuEnabledForInstruments unchanged.
        /// </summary>
        private void UpdateGlobalRosFlags(MobileInitializationInfo initializationInfo)
        {
            IsRfuEnabledGlobally = initializationInfo?.GlobalRFUIndicator ?? false;
            IsRosEnabled = initializationInfo?.GlobalROSIndicator ?? false;

            if (IsRfuEnabledGlobally.HasValue && IsRfuEnabledGlobally.Value) //only check for instrument support when rfu is allowed globally
                IsRfuEnabledForInstruments = initializationInfo?.HearingInstruments.Exists(o => o.IsRFUEnabled);

            if (IsRosEnabled.HasValue && IsRosEnabled.Value) //only check for instrument support when ros is allowed globally
                IsRosEnabledForInstrument = initializationInfo?.HearingInstruments.Exists(o => o.IsRFTEnabled);
        }

        /// <summary>
        /// Registers the device, then refreshes availability and fitting rating, and persists the
        /// baseline including last fitted ids before announcing the registration.
        /// </summary>
        private async Task<bool> HandleNewRegistration()
        {
            if (await HandleRegisterNewMobileDevice() == false)
                return false;

            Logger.Trace("Cloud registration complete: Mobile device id = '{0}'", MobileDeviceId);

            await UpdateLiveAssistanceAvailability();
            await _manager._cloudFR.GetFittingRatingAsync();
            PersistCloudRegistration(storeLastFittedId: true);

            AppRegisteredInCloud?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Tells every cloud base that consent is changing and then needed, in that order. If
        /// either teleaudiology flag is then off, both are set on through their fields, which
        /// raises no TeleAudiologyStatusChanged. The flags are persisted and AppRegisteredInCloud
        /// is raised.
        /// </summary>
        public void LiveAssistCallReceived()
        {
            _manager._cloudBases.ForEach((e) => e.ConsentChanging());
            _manager._cloudBases.ForEach((e) => e.ConsentNeeded());

            // Trigger update of Telause flag.
            if (!_isPatientTeleAudiologyEnabled || !_isHCPTeleAudiologyEnabled)
            {
                _isHCPTeleAudiologyEnabled = true;
                _isPatientTeleAudiologyEnabled = true;
                _persistenceManager.SetTeleAudiologyHCPAvailable(Configuration, _isHCPTeleAudiologyEnabled);
                _persistenceManager.SetTeleAudiologyPatientAvailable(Configuration, _isPatientTeleAudiologyEnabled);
                AppRegisteredInCloud?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Arguments go to the agent right side first. Consent identifiers come from the instrument
        /// that GetHearingInstrumentWithBestAvailableState picks.
        /// </summary>
        private async Task<MobileInitializationInfo> GetInitializationInfo()
        {
            var leftHiAsHiDataModel = CurrentRegistrationInfo.HearingInstrumentInfos.FirstOrDefault(hi => hi.EarSide == Earside.Left)?.ToHIDataModel();
            var rightHiAsHiDataModel = CurrentRegistrationInfo.HearingInstrumentInfos.FirstOrDefault(hi => hi.EarSide == Earside.Right)?.ToHIDataModel();

            var consentDataStoredInHi = HearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState().GetPatientConsentData();

            return await (await GetCloudAgent()).GetInitializationInfoAsync(rightHiAsHiDataModel, leftHiAsHiDataModel, MobileDeviceId, consentDataStoredInHi.HcpId, consentDataStoredInHi.StoreId, consentDataStoredInHi.PatientGuid);
        }

        /// <summary>
        /// For each instrument, the other id is compared with the value last sent, stored under a
        /// key built from the HIID. Only differences go to the cloud. A bimodal system uses the
        /// paired device's own id for every instrument. Settings are flushed once at the end, and
        /// only if something was written.
        /// </summary>
        private async Task HandleRegisterOtherIdChanged()
        {
            var mustSaveChanges = false;
            var conMgr = await Singleton.Get<IConnectionManager>();

            // ToArray iterates over a snapshot of the instrument list taken before the awaits
            // inside the loop.
            foreach (var hiInfo in CurrentRegistrationInfo.HearingInstrumentInfos.ToArray())
            {
                var persistenceKey = "HandleRegisterOtherIdChangedKeyPrefix-" + hiInfo.HIIDAsString;
                var historicalValueOtherId = _persistenceManager.GetUserSettingAsString(persistenceKey);
                var currentValueOtherId = conMgr.HearingSystemDescriptor.IsBimodal ? conMgr.HearingSystemDescriptor.BimodallyPairedDeviceOwnId : hiInfo.Instrument.Info.OtherId;

                // An empty stored value never counts as unchanged, so an instrument with no stored
                // value is always sent.
                if (!string.IsNullOrEmpty(historicalValueOtherId) && historicalValueOtherId == currentValueOtherId)
                    continue;

                // Stored marker plus empty current id means monaural and already sent. For
                // example, the marker with "" skips the instrument, while the marker with "A1"
                // sends "A1".
                if (historicalValueOtherId == "Not Used (Monaural)" && currentValueOtherId == "")
                    continue;

                var agent = await GetCloudAgent();
                CochlearPairingInfoModel pairingInfo = hiInfo.ToCochlearPairingInfoModel(MobileDeviceId, currentValueOtherId);
                await agent.UpdateCochlearPairingInformationAsync(pairingInfo);

                // Stored only once the cloud took it, so a failed update is sent again next time.
                // An empty id is stored as the monaural marker, because an empty stored value
                // would fail the unchanged test above and repeat the update each time.
                _persistenceManager.SetUserSetting(persistenceKey, currentValueOtherId != "" ? currentValueOtherId : "Not Used (Monaural)");
                mustSaveChanges = true;
            }

            if (mustSaveChanges)
                _persistenceManager.FlushUserSettings();
        }

        /// <summary>
        /// Refuses unless the whole hearing system is connected. Builds the device record with the
        /// stored user id setting, or "" if none. Stores the id the cloud returns right away,
        /// before PersistCloudRegistration runs.
        /// </summary>
        private async Task<bool> HandleRegisterNewMobileDevice()
        {
            if (!HearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
            {
                Logger.Error($"Cannot register with the cloud as the system isn't fully connected");
                return false;
            }

            ICloudAgent agent = await GetCloudAgent();

            string baiduUserId = _persistenceManager.GetUserSettingAsString("settings.baidu.userId") ?? "";

            if (!string.IsNullOrWhiteSpace(baiduUserId))
            {
                Logger.Trace($"Saved Baidu userId: {baiduUserId}");
            }


            MobileDeviceWithHearingInstruments mDevice =
                
                await CurrentRegistrationInfo.ToMobileDeviceWithHI(agent, MobileDeviceId, baiduUserId);
            
            // Assigning through the property raises PropertyChanged when the cloud returns a
            // different id.
            MobileDeviceId = await agent.RegisterMobileDeviceAsync(mDevice);
            _persistenceManager.SetMobileDeviceID(Configuration, MobileDeviceId);

            Logger.Trace("Registered mobile device: {0}", MobileDeviceId);
            return true;
        }

        /// <summary>
        /// Same preconditions and record as a new registration, but it updates the existing device
        /// id instead of getting a new one.
        /// </summary>
        private async Task<bool> UpdateMobileDeviceRegistration()
        {
            if (!HearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
            {
                Logger.Error($"Cannot update registration with the cloud as the system isn't fully connected");
                return false;
            }

            string baiduUserId = _persistenceManager.GetUserSettingAsString("settings.baidu.userId") ?? "";

            if (!string.IsNullOrWhiteSpace(baiduUserId))
            {
                Logger.Trace($"Saved Baidu userId: {baiduUserId}");
            }

            ICloudAgent agent = await GetCloudAgent();

            MobileDeviceWithHearingInstruments mDevice =

                await CurrentRegistrationInfo.ToMobileDeviceWithHI(agent, MobileDeviceId, baiduUserId);

            await agent.UpdateMobileDeviceAsync(mDevice);

            Logger.Trace("Updated mobile device registration: {0}", MobileDeviceId);
            return true;
        }


        /// <summary>
        /// Unknown instruments always need an update; known ones only when the persisted last
        /// fitted id differs. For example, a known HIID with stored 7 and current 7 gives false,
        /// and current 8 gives true.
        /// </summary>
        internal bool ShouldUpdateCloud(string hiid, ulong hiLastFittingId)
        {
            var persistentLastFitted = _persistenceManager.GetLastFittedId(Configuration, hiid);
            return !_knownDevicesIds.Contains(hiid) || persistentLastFitted != hiLastFittingId;
        }

        /// <summary>
        /// Marks consent as needed on every cloud base first, which clears this class's
        /// teleaudiology flags. It sends the full instrument list only if every instrument is
        /// connected, and throws CloudException otherwise.
        /// </summary>
        private async Task<bool> UpdateRegistrationWithChangedHiInformation()
        {
            _manager._cloudBases.ForEach((e) => e.ConsentNeeded());

            List<HearingInstrumentInfo> currentHearingInstruments = CurrentRegistrationInfo.HearingInstrumentInfos.ToList();

            Logger.Trace($"Updating with all instruments {currentHearingInstruments.Count}");
            if (currentHearingInstruments.TrueForAll(hi => hi.IsInstrumentsConnected(HearingModel.CurrentHearingSystem)))
            {
                ICloudAgent agent = await GetCloudAgent();
                string baiduUserId = _persistenceManager.GetUserSettingAsString("settings.baidu.userId") ?? "";
                MobileDeviceWithHearingInstruments mDevice = await CurrentRegistrationInfo.ToMobileDeviceWithHI(agent, MobileDeviceId, currentHearingInstruments, baiduUserId);
                await agent.RegisterMobileDeviceWithHIAsync(mDevice);
                return true;
            }

            Logger.Error("Cannot update registration with the cloud as the system isn't fully connected");
            throw new CloudException("Cannot update registration with the cloud with the new instruments");
        }

        /// <summary>
        /// The stored language changes only in PersistCloudRegistration, so a language that differs
        /// is sent on each run until a registration pass completes.
        /// </summary>
        private async Task HandleLanguage()
        {
            if (_persistenceManager.GetUILanguage(Configuration) != CurrentRegistrationInfo.DeviceInfo.UILanguage)
                await (await GetCloudAgent()).UpdateLanguageAsync(MobileDeviceId, CurrentRegistrationInfo.DeviceInfo.UILanguage);
        }

        /// <summary>
        /// Compares the stored push handle, VoIP handle and VoIP switch with the current device
        /// info, treating null current handles as empty. Any one difference sends the whole device
        /// record; otherwise nothing is sent.
        /// </summary>
        private async Task HandlePnsHandle()
        {
            string pnsHandle = _persistenceManager.GetPNSHandle(Configuration);
            string voIPHandle = _persistenceManager.GetVoIPHandle(Configuration);
            bool voipEnabled = _persistenceManager.GetVoIPEnabled(Configuration);

            string registeredInfoPnsHandle = CurrentRegistrationInfo.DeviceInfo.PNSHandle ?? string.Empty;
            string registeredInfoVoIPHandle = CurrentRegistrationInfo.DeviceInfo.VOIPPNSHandle ?? string.Empty;
            bool registeredInfoVoIPEnabled = CurrentRegistrationInfo.DeviceInfo.IsVOIPNotificationEnabled;

            if ((pnsHandle != registeredInfoPnsHandle) || (voIPHandle != registeredInfoVoIPHandle) || (voipEnabled != registeredInfoVoIPEnabled))
            {
                ICloudAgent agent = await GetCloudAgent();
                MobileDevice mDevice = CurrentRegistrationInfo.DeviceInfo.ToMobileDevice(MobileDeviceId);
                await agent.UpdatePNSHandleAsync(mDevice);
            }
            else
            {
                Logger.Trace("HandlePnsHandle(AppRegistrationInfo info, CAWrapper agent):: No new info for cloud");
            }
        }
        
        /// <summary>
        /// Returns false without a cloud call when the app is not registered.
        /// </summary>
        public async Task<bool> IsRemoteOptimizationServiceAvailableAsync()
        {
            if (!IsRegistered)
            {
                return false;
            }

            var agent = await GetCloudAgent();
            return await agent.IsRemoteOptimizationServiceAvailableAsync();
        }

        /// <summary>
        /// With no file, the set stays empty. Otherwise the set is replaced by the deserialized
        /// one, dropping the case-insensitive comparer used at construction.
        /// </summary>
        private void LoadKnownDeviceIds()
        {
            _knownDevicesIds.Clear();

            var knownDevicesString = _manager.FileSystemAdapter.ReadText(KnownDevicesFileName);

            if (knownDevicesString is null)
            {
                return;
            }

            _knownDevicesIds = JsonConvert.DeserializeObject<HashSet<string>>(knownDevicesString);
        }

        /// <summary>
        /// Writes the baseline that HasAppVersionChanged, HandleLanguage, HandlePnsHandle and
        /// ShouldUpdateCloud compare against. Last fitted ids are written only when
        /// storeLastFittedId is set. The known ids become exactly the current instruments and are
        /// written to the file as a JSON array.
        /// </summary>
        private void PersistCloudRegistration(bool storeLastFittedId = false)
        {
            Logger.Info("Persisting Cloud Information");
            _persistenceManager.SetAppVersion(Configuration, CurrentRegistrationInfo.DeviceInfo.AppVersion);
            _persistenceManager.SetUILanguage(Configuration, CurrentRegistrationInfo.DeviceInfo.UILanguage);
            _persistenceManager.SetPNSHandle(Configuration, CurrentRegistrationInfo.DeviceInfo.PNSHandle ?? string.Empty);
            _persistenceManager.SetVoIPHandle(Configuration, CurrentRegistrationInfo.DeviceInfo.VOIPPNSHandle ?? string.Empty);
            _persistenceManager.SetVoIPEnabled(Configuration, CurrentRegistrationInfo.DeviceInfo.IsVOIPNotificationEnabled);
            _persistenceManager.SetTeleAudiologyHCPAvailable(Configuration, _isHCPTeleAudiologyEnabled);
            _persistenceManager.SetTeleAudiologyPatientAvailable(Configuration, IsPatientTeleAudiologyEnabled);

            if (storeLastFittedId)
            {
                CurrentRegistrationInfo
                    .HearingInstrumentInfos
                    .ForEach(e =>
                    {
                        Logger.Trace($"Persisting last fitted id {e.HIIDAsString} {e.LastFittedId}");
                        _persistenceManager.SetLastFittedId(Configuration, e.HIIDAsString, e.LastFittedId);
                    });
            }

            // Clear plus UnionWith refills the existing set instead of replacing it, so its
            // comparer is kept.
            _knownDevicesIds.Clear();
            _knownDevicesIds.UnionWith(CurrentRegistrationInfo.HearingInstrumentInfos.Select(e => e.HIIDAsString));

            var json = JsonConvert.SerializeObject(_knownDevicesIds);

            _manager.FileSystemAdapter.WriteText(KnownDevicesFileName, json);
        }

        /// <summary>
        /// Turns both teleaudiology flags off and persists them. The patient flag goes through its
        /// property, so TeleAudiologyStatusChanged fires if it was on.
        /// </summary>
        internal override void ConsentNeeded()
        {
            base.ConsentNeeded();
            _persistenceManager.SetTeleAudiologyHCPAvailable(Configuration, _isHCPTeleAudiologyEnabled = false);
            _persistenceManager.SetTeleAudiologyPatientAvailable(Configuration, IsPatientTeleAudiologyEnabled = false);
        }

        /// <summary>
        /// With the build-level cloud switch off, all state is reset without reading storage.
        /// Otherwise the flags, device id and known ids are loaded, with a stored null
        /// teleaudiology value read as false.
        /// </summary>
        internal override void ReInitialize()
        {
            base.ReInitialize();

            if (HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.CloudDisabled)
            {
                IsRosEnabled = false;
                IsRfuEnabledGlobally = false;
                IsRfuEnabledForInstruments = false;
                _isHCPTeleAudiologyEnabled = false;
                IsPatientTeleAudiologyEnabled = false;
                MobileDeviceId = null;

                _knownDevicesIds.Clear();
                return;
            }

            IsRosEnabled = _persistenceManager.GetRosAvailable(Configuration);
            IsRfuEnabledGlobally = _persistenceManager.GetRfuAvailable(Configuration);
            // Left unknown until the next registration with the global RFU indicator set gives it
            // a value.
            IsRfuEnabledForInstruments = null;
            _isHCPTeleAudiologyEnabled = _persistenceManager.GetTeleAudiologyHCPAvailable(Configuration) == true;
            IsPatientTeleAudiologyEnabled = _persistenceManager.GetTeleAudiologyPatientAvailable(Configuration) == true;
            MobileDeviceId = _persistenceManager.GetMobileDeviceID(Configuration);
            LoadKnownDeviceIds();
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion methods

        #region fields
        /// <summary>
        /// File that holds the known instrument ids as a JSON array.
        /// </summary>
        private const string KnownDevicesFileName = "CloudManagerKnownDeviceIds.json";
        /// <summary>
        /// Sent as the push handle when no handle is available.
        /// </summary>
        private const string PushTokenNoHandle = "FE66489F304DC75B8D6E8200DFF8A456E8DAEACEC428B427E9518741C92C6660";
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudRegister>();

        private string _mobileDeviceId;
        private bool? _isRosEnabled;
        private bool? _isRfuEnabledGlobally;
        private bool? _isRfuEnabledForInstruments;
        private bool? _isRosEnabledForInstrument;
        /// <summary>
        /// HIID strings of instruments included in the last persisted registration, compared
        /// case-insensitively until LoadKnownDeviceIds replaces the set.
        /// </summary>
        private HashSet<string> _knownDevicesIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion fields
    }
}

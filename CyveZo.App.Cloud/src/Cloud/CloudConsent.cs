/*
 * Tracks whether the user has consented to cloud services and turns each consent result into a
 * CloudAvailabilityInfo, which is persisted for the current configuration and announced through
 * CloudAvailabilityChanged. Consent is read from and written to the cloud agent inside
 * InvokeCloudCall. SubmitConsent and UpdateConsent first tell every cloud handler of the manager
 * that consent is changing, then send the hearing instrument models, may try to register, and
 * recompute availability through UpdateConsentStatusAsync and UpdateCloudAvailability. An
 * availability change made through the CloudAvailability setter is saved and announced at once,
 * unless registration is in progress. In that case the event is held in a flag and raised later by
 * LoadCloudAvailability, CloudRegistrated or RequestConsentAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Common.Logging;

using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudAgentMobile.Models;

using Cloud.Extensions;
using Model;

namespace Cloud
{
    using Model.Consent;

    /// <summary>
    /// Its shared state is the availability value and the held-event flag. Other handlers read the
    /// availability through the manager, as CloudFR does before fetching ratings.
    /// </summary>
    internal class CloudConsent : CloudBase, ICloudConsent
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudConsent>();

        /// <summary>
        /// Written through the CloudAvailability setter, or directly by LoadCloudAvailability and
        /// ReInitialize, which skip both saving and the immediate event.
        /// </summary>
        CloudAvailabilityInfo _cloudAvailability;

        /// <summary>
        /// Set when availability changed while registration was in progress. It is cleared by
        /// whichever of LoadCloudAvailability, CloudRegistrated or RequestConsentAsync raises the
        /// held event first.
        /// </summary>
        bool _invokeCloudAvailabilityChanged;

        /// <summary>
        /// UpdateConsent and SubmitConsent both pass this lock to RegisterIfPossible, so both paths
        /// hand the registration handler the same lock.
        /// </summary>
        Common.AsyncLock _submitConsentRegisterLock = new Common.AsyncLock();

        /// <summary>
        /// These are the checks the base applies when a call gives none. Every InvokeCloudCall in
        /// this class passes its own checks.
        /// </summary>
        internal override CloudCallChecks DefaultChecks
        {
            get
            {
                return CloudCallChecks.Registered | CloudCallChecks.RFUConsent;
            }
        }

        public CloudAvailabilityInfo CloudAvailability
        {
            get
            {
                return _cloudAvailability;
            }

            set
            {
                // A value is stored, saved and announced only when it differs by the type's !=
                // operator. Assigning the same value does nothing.
                if (value != _cloudAvailability)
                {
                    logger.Debug("Cloud availability changed from {0} to {1}", _cloudAvailability, value);
                    _cloudAvailability = value;
                    // This must come after the assignment, because SaveCloudAvailability reads the
                    // property, not the incoming value.
                    SaveCloudAvailability();

                    try
                    {
                        // While registration is in progress the event is not raised but remembered
                        // in _invokeCloudAvailabilityChanged. The sender is the manager, not this
                        // handler.
                        if (_manager._cloudRegisterHandler._currentState != CloudManagerRegistrationState.Registering)
                        {
                            logger.Trace("Invoking CloudAvailabilityChanged");
                            CloudAvailabilityChanged?.Invoke(_manager, EventArgs.Empty);
                        }
                        else
                        {
                            _invokeCloudAvailabilityChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from event handlers are logged and passed on to whoever
                        // assigned the property, after the new value has already been stored and
                        // saved.
                        logger.Error(ex, "Error calling cloud availability changed");
                        throw ex;
                    }
                }
            }
        }
       
        public event EventHandler CloudAvailabilityChanged;

        /// <summary>
        /// Cloud handler for consent
        /// </summary>
        /// <param name="manager"> cloud manager</param>
        internal CloudConsent(CloudManager manager) : base(manager)
        {
        }

        /// <summary>
        /// Runs with NoChecks, so it works before registration. The request carries the UI
        /// language, both hearing instrument models and the mobile device id.
        /// </summary>
        public Task<ConsentInfo> GetLatestConsentAsync()
        {
            return InvokeCloudCall(async () =>
                {
                    var cloudAgent = await GetCloudAgent();
                    var regInfo = CurrentRegistrationInfo;
                    return (await cloudAgent.GetLatestConsentAsync(
                        regInfo.DeviceInfo.UILanguage,
                        regInfo.HIRightModel,
                        regInfo.HILeftModel,
                        _manager.MobileDeviceId)).ToConsentInfo();
                },
                CloudCallChecks.NoChecks);
        }

        /// <summary>
        /// Needs registration. Only one instrument model is sent: the right one, or the left when
        /// no right model is set.
        /// </summary>
        public Task<ConsentInfo> GetPatientConsentedInfoAsync()
        {
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                var regInfo = CurrentRegistrationInfo;
                var hi = regInfo.HIRightModel ?? regInfo.HILeftModel;
                logger.Trace("GetPatientConsentedInfoAsync – deviceId: \"{0}\", hi: \"{1}\"", _manager.MobileDeviceId, new Common.Logging.LogArgumentDeferred(() => Newtonsoft.Json.JsonConvert.SerializeObject(hi)));
                return (await cloudAgent.GetPatientConsentedInfoAsync(_manager.MobileDeviceId, hi)).ToConsentInfo();
            }, CloudCallChecks.Registered);
        }

        /// <summary>
        /// Chooses the instrument the same way as GetPatientConsentedInfoAsync but asks the agent
        /// for the consent status. UpdateConsentStatusAsync uses this when it is given no model.
        /// </summary>
        public Task<ConsentInfo> GetPatientConsentStatusAsync()
        {
            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                var hi = CurrentRegistrationInfo.HIRightModel ?? CurrentRegistrationInfo.HILeftModel;
                logger.Trace("GetPatientConsentStatusAsync – deviceId: \"{0}\", hi: \"{1}\"", _manager.MobileDeviceId, new Common.Logging.LogArgumentDeferred(() => Newtonsoft.Json.JsonConvert.SerializeObject(hi)));
                var status = await cloudAgent.GetPatientConsentStatusAsync(_manager.MobileDeviceId, hi);

                return status.ToConsentInfo();
            }, CloudCallChecks.Registered);
        }

        /// <summary>
        /// Sends a changed answer from the user. Every cloud handler of the manager gets
        /// ConsentChanging before the cloud call is started.
        /// </summary>
        public Task UpdateConsent(ConsentResponse consentResponse)
        {
            _manager._cloudBases.ForEach(e => e.ConsentChanging());

            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                var info = CurrentRegistrationInfo;
                var status = consentResponse.ConsentResult.ToConsentStatus();
                var his = CurrentRegistrationInfo.HearingInstrumentInfos;

                var mobileDeviceWithHearingInstruments = await CurrentRegistrationInfo.ToMobileDeviceWithHI(cloudAgent, _manager.MobileDeviceId, his);
                var leftHI = mobileDeviceWithHearingInstruments.HearingInstruments.FirstOrDefault(item => item.EarSide == EarSide.Left);
                var rightHI = mobileDeviceWithHearingInstruments.HearingInstruments.FirstOrDefault(item => item.EarSide == EarSide.Right);

                // The callback receives the left model first and the right second. The agent calls
                // below take them in right-then-left order.
                await AttachChallengeToHearingInstrumentBeforeConsentOperation(
                cloudAgent,
                "update consent",
                async (leftModel, rightModel) =>
                {
                    logger.Trace("UpdatePatientConsentAsync – consentId: \"{0}\", status: \"{1}\", deviceId: \"{2}\", hiRight: \"{3}\", hiLeft: \"{4}\"", consentResponse.ConsentId, status, _manager.MobileDeviceId, new Common.Logging.LogArgumentDeferred(() => Newtonsoft.Json.JsonConvert.SerializeObject(rightModel)), new Common.Logging.LogArgumentDeferred(() => Newtonsoft.Json.JsonConvert.SerializeObject(leftModel)));
                    bool success = false;

                    // Discontinued is sent without asking the cloud first. Any other answer is
                    // sent only when ShouldExecuteUpdateConsent finds it differs from what is
                    // stored.
                    if ((status == ConsentStatus.Discontinued) || (await ShouldExecuteUpdateConsent(status)))
                    {
                        success = await cloudAgent.UpdatePatientConsentAsync(consentResponse.ConsentId, status, _manager.MobileDeviceId, rightModel, leftModel);
                    }

                    // Optional consent is updated only when the user accepted the services,
                    // registering first if needed. After this call, success holds its result.
                    if (consentResponse.IsServicesGivenByUser)
                    {
                        if (!IsRegistered)
                        {
                            await _manager._cloudRegisterHandler.RegisterIfPossible(_submitConsentRegisterLock);
                        }

                        if (IsRegistered)
                        {
                            success = await cloudAgent.UpdateOptionalConsentAsync(consentResponse.ConsentId, consentResponse.OptionalConsent, _manager.MobileDeviceId, rightModel, leftModel);
                        }
                    }
                    // Refreshes availability from the cloud whatever the outcome of the calls
                    // above.
                    await UpdateConsentStatusAsync();
                    logger.Trace("UpdateConsent result = {0}", success ? "success" : "failure");
                });
            }, CloudCallChecks.NoChecks);
        }

        /// <summary>
        /// Decides whether a non-Discontinued answer needs sending. Examples: stored No and answer
        /// Yes gives true; stored Yes and answer Yes gives false; stored Discontinued and answer
        /// Yes gives false, so a discontinued consent is not set back to Yes here. The stored
        /// status is fetched before the Discontinued test, so that call is made even for
        /// Discontinued. UpdateConsent avoids the fetch by testing Discontinued first.
        /// </summary>
        async Task<bool> ShouldExecuteUpdateConsent(ConsentStatus userResponseStatus)
        {
            var currentConsentedInfo = await GetPatientConsentedInfoAsync();

            if (userResponseStatus== ConsentStatus.Discontinued)
            {
                return true;
            }

            var isCurrentConsentedInfoStatusLowerThanYes = userResponseStatus == ConsentStatus.Yes && (currentConsentedInfo.Status == ConsentStatus.Discontinued);
            if (userResponseStatus == currentConsentedInfo.Status|| isCurrentConsentedInfoStatusLowerThanYes)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the first consent answer: Yes when the user accepted the services, otherwise No.
        /// ConsentChanging goes to every cloud handler before the call starts.
        /// </summary>
        public Task SubmitConsent(ConsentResponse consentResponse)
        {
            _manager._cloudBases.ForEach(e => e.ConsentChanging());

            return InvokeCloudCall(async () =>
            {
                var cloudAgent = await GetCloudAgent();
                var info = CurrentRegistrationInfo;
                var status = consentResponse.IsServicesGivenByUser ? ConsentStatus.Yes : ConsentStatus.No;
                var isRegistered = IsRegistered;

                // A No from an unregistered device is not sent. Availability becomes None locally
                // with LitePast origin, analytics is turned off on it, and the user's answer is
                // recorded as the last user consent.
                if ((status == ConsentStatus.No) && !IsRegistered)
                {
                    UpdateCloudAvailability(false, ConsentOrigin.LitePast, consentResponse);
                    return;
                }

                await AttachChallengeToHearingInstrumentBeforeConsentOperation(
                    cloudAgent,
                    "submit consent",
                    async (leftModel, rightModel) =>
                    {
                        logger.Trace("SubmitPatientConsent – patientName: <null>, consentId: \"{0}\", hiRight: \"{1}\", hiLeft: \"{2}\", deviceId: \"{3}\", language: \"{4}\", optionalConsent: <null>", consentResponse.ConsentId, new Common.Logging.LogArgumentDeferred(() => Newtonsoft.Json.JsonConvert.SerializeObject(rightModel)), new Common.Logging.LogArgumentDeferred(() => Newtonsoft.Json.JsonConvert.SerializeObject(leftModel)), _manager.MobileDeviceId, info.DeviceInfo.UILanguage);
                        // Optional consent is sent only with Yes; a No sends an empty string.
                        var optionalConsent = string.Empty;
                        if (status == ConsentStatus.Yes)
                        {
                            optionalConsent = consentResponse.OptionalConsent;
                        }
                        // The patient name is sent as null.
                        bool success = await cloudAgent.SubmitPatientConsent(null, consentResponse.ConsentId, status, rightModel, leftModel, _manager.MobileDeviceId, info.DeviceInfo.UILanguage, optionalConsent);
                        logger.Trace("SubmitConsent result = {0}", success ? "success" : "failure");

                        // Registration is started only when the handler is not already
                        // registering.
                        if (_manager._cloudRegisterHandler._currentState != CloudManagerRegistrationState.Registering)
                        {
                            await _manager._cloudRegisterHandler.RegisterIfPossible(_submitConsentRegisterLock);
                        }

                        // Once registered, Yes refreshes availability from the cloud, while No
                        // sets None with LitePast origin. If the device is still unregistered,
                        // availability is left as it is.
                        if (IsRegistered)
                        {
                            if (status == ConsentStatus.Yes)
                            {
                                await UpdateConsentStatusAsync();
                            }
                            else
                            {
                                UpdateCloudAvailability(false, ConsentOrigin.LitePast);
                            }
                        }
                    });
            }, CloudCallChecks.NoChecks);
        }

        /// <summary>
        /// When a mobile device id is present, the stored models are passed straight through.
        /// Otherwise the models are built from the instruments, and every instrument must be
        /// connected or a CloudException is thrown.
        /// </summary>
        private async Task AttachChallengeToHearingInstrumentBeforeConsentOperation(ICloudAgent agent, string operation, Func<HearingInstrumentDataModel, HearingInstrumentDataModel, Task> actionAfterChallengeAddOperation)
        {
            var currentRegistrationInfo = CurrentRegistrationInfo;
            if (!string.IsNullOrWhiteSpace(_manager.MobileDeviceId))
            {
                await actionAfterChallengeAddOperation(currentRegistrationInfo.HILeftModel, currentRegistrationInfo.HIRightModel);
                return;
            }
            var hearingInstrumentInfos = currentRegistrationInfo.HearingInstrumentInfos;
            // Reached only with a blank MobileDeviceId, which is still passed on. FirstOrDefault
            // yields null for an ear side that has no instrument.
            var mobileDeviceWithHearingInstruments = await CurrentRegistrationInfo.ToMobileDeviceWithHI(agent, _manager.MobileDeviceId, hearingInstrumentInfos);
            var leftHI = mobileDeviceWithHearingInstruments.HearingInstruments.FirstOrDefault(item => item.EarSide == EarSide.Left);
            var rightHI = mobileDeviceWithHearingInstruments.HearingInstruments.FirstOrDefault(item => item.EarSide == EarSide.Right);

            // With no instrument infos, All returns true, so the action runs without any
            // connection check.
            if (hearingInstrumentInfos.All(hi => hi.IsInstrumentsConnected(HearingModel.CurrentHearingSystem)))
            {
                await actionAfterChallengeAddOperation(leftHI, rightHI);
            }
            else
            {
                logger.Error($"Cannot {operation} as the system isn't fully connected");
                throw new CloudException($"Cannot {operation} as the system isn't fully connected");
            }
        }

        /// <summary>
        /// Raises the event at once with this handler as sender, unlike the setter and the
        /// held-event paths, which pass the manager. It neither saves nor touches the held-event
        /// flag.
        /// </summary>
        internal void NotifyCloudAvailability()
        {
            CloudAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The status is the consent model passed in, else the patient's status from the cloud. If
        /// the patient has only lite consent, the latest consent is fetched instead, so that a
        /// new version or origin is taken from it.
        /// </summary>
        public Task<ConsentInfo> UpdateConsentStatusAsync(ConsentModel consentModel = null)
        {
            return InvokeCloudCall(async () =>
            {
                // A given model is converted locally and no status call is made.
                var currentPatientConsentInfo = consentModel?.ToConsentInfo() ?? await GetPatientConsentStatusAsync();
                if (currentPatientConsentInfo.Status == ConsentStatus.LiteOnly)
                {
                    currentPatientConsentInfo = await GetLatestConsentAsync();
                }

                logger.Trace("IsConsentGiven: {0}, Origin: {1}, Id: {2}",
                    currentPatientConsentInfo.IsConsentGiven,
                    currentPatientConsentInfo.Origin,
                    currentPatientConsentInfo.ConsentId);

                // A newer consent version forces availability to None, even if the older consent
                // was given.
                if (currentPatientConsentInfo.IsNewVersionAvailable)
                {
                    UpdateCloudAvailability(false, currentPatientConsentInfo.Origin);
                }
                else
                {
                    UpdateCloudAvailability(currentPatientConsentInfo.IsConsentGiven, currentPatientConsentInfo.Origin);
                }
                // Analytics is enabled only when both analytics and consent are given. It is set
                // on the value CloudAvailability holds after the assignment above.
                CloudAvailability.SetAnalyticsAvailability(currentPatientConsentInfo.IsAnalyticsGiven && currentPatientConsentInfo.IsConsentGiven);

                return currentPatientConsentInfo;
            }, CloudCallChecks.NoChecks);
        }

        /// <summary>
        /// Combines the consent result with the ROS flag into an availability value. RFU counts as
        /// always present, so Hidden is never reached in the first branch. LitePast origin always
        /// disables ROS. Consent given from any other origin (the consent screens, a new version, the
        /// user) gives RFU, and ROS when the service offers it.
        /// </summary>
        internal void UpdateCloudAvailability(bool isConsentGiven, ConsentOrigin origin, ConsentResponse response = null)
        {
            var currentAvailability = CloudAvailabilityInfo.Unknown;
            logger.Trace("UpdateCloudAvailability – isConsentGiven = {0}, origin = {1}", isConsentGiven, origin);

            _ = CurrentRegistrationInfo?.HIRightInfo;
            _ = CurrentRegistrationInfo?.HILeftInfo;
            var anyRfu = true;

            // Any IsRosEnabled value other than true counts as off.
            var anyRos = _manager._cloudRegister.IsRosEnabled == true && origin != ConsentOrigin.LitePast;

            logger.Trace("UpdateCloudAvailability – anyRfu = {0}, anyRft = {1}", anyRfu, anyRos);

            if (!anyRos && !anyRfu)
            {
                logger.Trace("UpdateCloudAvailability – No RFU nor RFT, setting cloud availability to hidden");
                currentAvailability = CloudAvailabilityInfo.Hidden;
            }
            else if (isConsentGiven)
            {
                if (origin == ConsentOrigin.LitePast)
                {
                    // Example: with IsRosEnabled false this gives RfuOnly. Otherwise anyRos is
                    // false here because of LitePast, so the result is Get(true, false).
                    currentAvailability = (_manager._cloudRegister.IsRosEnabled == false) ? (anyRfu ? CloudAvailabilityInfo.RfuOnly : CloudAvailabilityInfo.Hidden) : (anyRos | anyRfu ? CloudAvailabilityInfo.Get(anyRfu, anyRos) : CloudAvailabilityInfo.Hidden);
                }
                else
                {
                    // Example: IsRosEnabled true gives Get(true, true); false or unset gives
                    // Get(true, false).
                    currentAvailability = (anyRos | anyRfu ? CloudAvailabilityInfo.Get(anyRfu, anyRos) : CloudAvailabilityInfo.Hidden);
                }

                logger.Trace("UpdateCloudAvailability – Origin = {0}, RFU = {1}, ROS = {2}, Hidden = {3}", origin, currentAvailability.IsRfuAvailable, currentAvailability.IsRosAvailable, currentAvailability.IsHidden);
            }
            else
            {
                logger.Trace("UpdateCloudAvailability – No consent given, setting cloud availability to none");
                currentAvailability = CloudAvailabilityInfo.None;
            }
            // Analytics is on only when the user gave it and consent is given. The user's raw
            // answer is kept as the last user consent.
            if (response != null)
            {
                currentAvailability.SetAnalyticsAvailability(response.IsAnalyticGivenByUser & isConsentGiven);
                currentAvailability.SetLastUserConsent(response.ConsentResult);
            }
            // Assigned last, so the setter compares and saves the finished value.
            CloudAvailability = currentAvailability;
        }

        public bool IsRFUConsentGiven
        {
            // A null RFU flag counts as not given.
            get { return IsRegistered && _cloudAvailability.IsRfuAvailable == true; }
        }

        /// <summary>
        /// Loads the cloud availabilities for the loaded hi from persistence
        /// </summary>
        internal void LoadCloudAvailability()
        {
            // An unregistered device gets Hidden and returns early, leaving any held event
            // pending.
            if (!IsRegistered)
            {
                logger.Debug("Not yet registered");
                _cloudAvailability = CloudAvailabilityInfo.Hidden;
                return;
            }

            var ros = PersistenceManager.GetRosAvailable(Configuration);
            var rfu = PersistenceManager.GetRfuAvailable(Configuration);
            // Both flags must have been stored; a single stored flag is treated as nothing stored.
            if (ros.HasValue && rfu.HasValue)
            {
                // Writing the field bypasses the setter, so loading neither re-saves the value nor
                // raises the event by itself.
                _cloudAvailability = CloudAvailabilityInfo.Get(rfu, ros);
                logger.Debug("Loaded cloud availability {0}", _cloudAvailability);
            }
            else
            {
                logger.Debug("No cloud availability to load");
                _cloudAvailability = CloudAvailabilityInfo.Hidden;
            }

            // A change held during registration is announced here, once the loaded value is in
            // place.
            if (_invokeCloudAvailabilityChanged)
            {
                _invokeCloudAvailabilityChanged = false;
                CloudAvailabilityChanged?.Invoke(_manager, EventArgs.Empty);
            }
        }
      
        /// <summary>
        /// Saves the cloud availabilities for the current hi in persistence
        /// </summary>
        internal void SaveCloudAvailability()
        {
            logger.Trace("Cloud availability changed -- ROS: {0}, RFU: {1}", CloudAvailability.IsRosAvailable, CloudAvailability.IsRfuAvailable);
            // Unset flags are stored as false, so a later load reads them back as false rather
            // than as missing.
            PersistenceManager.SetRosAvailable(Configuration, CloudAvailability.IsRosAvailable.GetValueOrDefault());
            PersistenceManager.SetRfuAvailable(Configuration, CloudAvailability.IsRfuAvailable.GetValueOrDefault());

            PersistenceManager.FlushUserSettings();
        }

        internal override void ReInitialize()
        {
            base.ReInitialize();
            // The field is set to Hidden before loading; the load then replaces it from
            // persistence for the current configuration.
            _cloudAvailability = CloudAvailabilityInfo.Hidden;
            LoadCloudAvailability();
        }

        internal override void CloudRegistrated()
        {
            base.CloudRegistrated();
            // Raises a change held during registration, after the base has handled registration;
            // the sender is the manager.
            if (_invokeCloudAvailabilityChanged)
            {
                _invokeCloudAvailabilityChanged = false;
                if (CloudAvailabilityChanged != null)
                {
                    CloudAvailabilityChanged(_manager, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Asks the consent manager for consent, marked as not initiated by the user. Availability
        /// is first set to Unknown through the setter, so it is saved and may raise the event.
        /// </summary>
        internal async Task<ConsentResult> RequestConsentAsync(ConsentState state)
        {
            var result = ConsentResult.NotSet;
            try
            {
                CloudAvailability = CloudAvailabilityInfo.Unknown;
                var consentManager = await Common.Singleton.Get<IConsentManager>();
                result = await consentManager.RequestConsentAsync(state, requestInitiatedByUser: false);
            }
            finally
            {
                // NotSet means the request threw or gave no answer. In that case availability
                // stays Unknown and a held event stays pending. Accept sets None here; any other
                // answer leaves Unknown.
                if (result != ConsentResult.NotSet)
                {
                    if (result == ConsentResult.Accept)
                    {
                        CloudAvailability = CloudAvailabilityInfo.None;
                    }

                    if (_invokeCloudAvailabilityChanged)
                    {
                        _invokeCloudAvailabilityChanged = false;
                        CloudAvailabilityChanged?.Invoke(_manager, EventArgs.Empty);
                    }
                }
            }

            return result;
        }
    }
}

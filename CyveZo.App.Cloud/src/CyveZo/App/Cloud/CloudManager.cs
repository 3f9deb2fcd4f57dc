/*
 * Acts as the entry point to the cloud features: it builds one feature object per area, exposes
 * each through its interface, and hands out a shared, lazily created cloud agent through
 * GetCloudAgent. Creating and disposing that agent both run under one async lock. When the
 * configuration or the device country code changes while an agent exists, the agent's settings are
 * compared with the new ones. If any differ, the agent is disposed, every registered CloudBase is
 * re-initialized, registration runs again and cloud availability is announced before and after it.
 */
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common.Extensions;
using CyveZo.App.Common.Logging;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;
using CyveZo.App.Persistence.Hearing;
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.Model.Managers;

namespace CyveZo.App.Cloud
{
    class CloudManager : ICloudManager
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudManager>();

        /// <summary>
        /// The shared cloud agent, null until GetCloudAgent first creates it and again after
        /// DetachAndDisposeWrapper. Every change predicate below dereferences it, so those
        /// predicates may only run while it is non-null.
        /// </summary>
        private ICloudAgent _wrapper;

        private readonly ICloudAgentCreator _cloudAgentCreator;

        /// <summary>
        /// Serializes agent creation in GetCloudAgent against agent disposal during
        /// re-initialization.
        /// </summary>
        private readonly AsyncLock _cloudAgentLock;

        /// <summary>
        /// Starts empty and grows only through RegisterCloudBase, so Initialize and
        /// ReInitializeEachCloudBase reach just the objects that registered, in registration order.
        /// </summary>
        internal readonly List<CloudBase> _cloudBases;

        internal readonly CloudADL _cloudADL;
        internal readonly CloudRSR _cloudRSR;
        internal readonly CloudRFU _cloudRFU;
        internal readonly CloudRFT _cloudRFT;
        internal readonly CloudFR _cloudFR;
        internal readonly CloudDHR _cloudDHR;
        internal readonly CloudRegister _cloudRegister;
        internal readonly CloudConsent _cloudConsent;
        internal readonly CloudRegisterHandler _cloudRegisterHandler;
        internal readonly CloudTransducer _cloudTransducer;
        internal readonly CloudRendezvous _cloudRendezvous;
        internal readonly CloudHIMessage _cloudHIMessage;
        internal readonly CloudFactoryReset _cloudFactoryReset;
        internal readonly CloudHearingProfileUpload _cloudHearingProfileUpload;

        internal ConfigurationManager ConfigurationManager { get; private set; }
        internal IDeviceLocaleManager DeviceLocaleManager { get; private set; }
        internal INetworkMonitor NetworkMonitor { get; private set; }
        internal IFileSystemAdapter FileSystemAdapter { get; private set; }
        internal LogManager LogManager { get; private set; }
        internal IPersistenceManager PersistenceManager { get; private set; }
        internal IHearingModel HearingModel { get; private set; }

        internal ConfigurationData Configuration => ConfigurationManager.Configuration;

        public CloudManager(ICloudAgentCreator creator, IPersistenceManager persistenceManager, INetworkMonitor networkMonitor, IFileSystemAdapter fileSystemAdapter, IHearingModel hearingModel, LogManager logManager, ConfigurationManager configurationManager, IDeviceLocaleManager deviceLocaleManager)
        {
            Logger.Trace("Cloud Initializing");

            _cloudAgentCreator = creator;
            PersistenceManager = persistenceManager;
            NetworkMonitor = networkMonitor;
            FileSystemAdapter = fileSystemAdapter;
            HearingModel = hearingModel;
            LogManager = logManager;
            ConfigurationManager = configurationManager;
            DeviceLocaleManager = deviceLocaleManager;

            // Both events go to one handler, which does nothing until an agent exists, so changes
            // raised before the first GetCloudAgent call have no effect.
            ConfigurationManager.ConfigurationChanged += HandleConfigurationChanged;
            DeviceLocaleManager.CountryCodeChanged += HandleConfigurationChanged;

            _cloudBases = new List<CloudBase>();
            _cloudAgentLock = new AsyncLock();

            // Each feature object receives this manager, through which it can reach the shared
            // agent and the dependencies above.
            _cloudADL = new CloudADL(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudRSR = new CloudRSR(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudRFT = new CloudRFT(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudRFU = new CloudRFU(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudFR = new CloudFR(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudDHR = new CloudDHR(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudRegister = new CloudRegister(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudConsent = new CloudConsent(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudRegisterHandler = new CloudRegisterHandler(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudTransducer = new CloudTransducer(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudRendezvous = new CloudRendezvous(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudHIMessage = new CloudHIMessage(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudFactoryReset = new CloudFactoryReset(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
            _cloudHearingProfileUpload = new CloudHearingProfileUpload(this, PersistenceManager, HearingModel, NetworkMonitor, ConfigurationManager, LogManager, FileSystemAdapter);
        }

        public string MobileDeviceId { get { return _cloudRegister.MobileDeviceId; } }

        public ICloudADL ADL => _cloudADL;
        public ICloudConsent Consent => _cloudConsent;
        public ICloudDHR DHR => _cloudDHR;
        public ICloudFR FR => _cloudFR;
        public ICloudRegister Register => _cloudRegister;
        public ICloudRFT RFT => _cloudRFT;
        public ICloudRFU RFU => _cloudRFU;
        public ICloudRSR RSR => _cloudRSR;
        public ICloudTransducer Transducer => _cloudTransducer;
        public ICloudRendezvous Rendezvous => _cloudRendezvous;
        public ICloudFactoryReset FactoryReset => _cloudFactoryReset;
        public ICloudHIMessage HIMessage => _cloudHIMessage;
        public ICloudHearingProfileUpload HearingProfileUpload => _cloudHearingProfileUpload;

        public AppRegistrationInfo CurrentRegistrationInfo { get; private set; }

        public bool IsCloudAvailable => NetworkMonitor.IsNetworkAvailable;

        public XPlatform.CloudCommonData.Models.RemoteFineTuningRatingsModel RemoteFineTuningRatingsModel => _cloudFR.RemoteFineTuningRatingsModel;

        /// <summary>
        /// Subscriptions are forwarded to the consent object, which owns and raises the event; the
        /// manager keeps no handler list of its own.
        /// </summary>
        public event EventHandler CloudAvailabilityChanged
        {
            add
            {
                _cloudConsent.CloudAvailabilityChanged += value;
            }
            remove
            {
                _cloudConsent.CloudAvailabilityChanged -= value;
            }
        }

        /// <summary>
        /// Subscriptions are forwarded to the register object, which owns and raises the event.
        /// </summary>
        public event EventHandler AppRegisteredInCloud
        {
            add
            {
                _cloudRegister.AppRegisteredInCloud += value;
            }
            remove
            {
                _cloudRegister.AppRegisteredInCloud -= value;
            }
        }


        /// <summary>
        /// Calls ReInitialize on each registered CloudBase and returns the manager itself as an
        /// object.
        /// </summary>
        internal object Initialize()
        {
            _cloudBases.ForEach(cb =>
            {
                cb.ReInitialize();
            });

            Logger.Trace("Cloud Initialized");

            return this;
        }

        internal void RegisterCloudBase(CloudBase cloudBase)
        {
            _cloudBases.Add(cloudBase);
        }

        /// <summary>
        /// The info is stored first because GetCloudAgent passes CurrentRegistrationInfo to the
        /// agent creator; a null argument throws before any state changes. The register object then
        /// adjusts the stored info and the handler attempts registration.
        /// </summary>
        public async Task RegisterAppAsync(AppRegistrationInfo info)
        {
            Logger.Trace("RegisterAppAsync started");

            CurrentRegistrationInfo = info ?? throw new ArgumentNullException(nameof(info));

            _cloudRegister.AdjustCurrentRegistrationInfo();

            await _cloudRegisterHandler.RegisterIfPossible(null);
        }

        /// <summary>
        /// Runs for both configuration and country code changes. The CanReInitialize check must
        /// come first, since ReInitializationIsNeeded reads properties of _wrapper; with no agent
        /// there is nothing stale to replace.
        /// </summary>
        private async void HandleConfigurationChanged(object sender, EventArgs e)
        {
            if (CanReInitialize == false)
                return;

            if (ReInitializationIsNeeded)
                await ReInitialize();
        }

        /// <summary>
        /// Marks cloud availability as none when the agent reports a revoked license; attached when
        /// the agent is created and detached before it is disposed.
        /// </summary>
        private void Wrapper_LicenseRevoked(object sender, EventArgs e)
        {
            _cloudConsent.CloudAvailability = CloudAvailabilityInfo.None;
        }

        /// <summary>
        /// Double-checked creation: the lock-free test skips the lock once the agent reports itself
        /// initialized. Inside the lock an agent is created only when none exists, so an existing
        /// but not yet initialized agent is returned as is. Throws NoNetworkException when no agent
        /// exists and the network is down. The revocation handler is attached before the agent is
        /// published in _wrapper.
        /// </summary>
        internal async Task<ICloudAgent> GetCloudAgent()
        {
            if (_wrapper?.IsCloudAgentInitialized != true)
            {
                using (await _cloudAgentLock.LockAsync())
                {
                    if (_wrapper == null)
                    {
                        if (NetworkMonitor.IsNetworkAvailable == false)
                            throw new NoNetworkException();

                        Logger.Info("Create wrapper for base uri {0}", Configuration.EndpointDiscoveryServiceUrl);

                        var wrapper = await _cloudAgentCreator.CreateCloudAgent(Configuration, CurrentRegistrationInfo);
                        wrapper.LicenseRevoked += Wrapper_LicenseRevoked;
                        _wrapper = wrapper;

                        Logger.Trace("Ready: {0}", wrapper.IsCloudAgentInitialized);
                    }
                }
            }

            return _wrapper;
        }

        /// <summary>
        /// This check and the next compare with the current culture, ignoring case, so values such
        /// as 'Prod' and 'prod' count as equal and do not trigger re-initialization.
        /// </summary>
        private bool EndpointDiscoveryServiceUriChanged => StringComparer.CurrentCultureIgnoreCase.Compare(_wrapper.EndpointDiscoveryServiceUri, Configuration.EndpointDiscoveryServiceUrl) != 0;
        private bool CloudEnvironmentChanged => StringComparer.CurrentCultureIgnoreCase.Compare(_wrapper.CloudEnvironment, Configuration.GnOsCloudEnvironment) != 0;
        /// <summary>
        /// True only when a client license is configured and differs from the license persisted for
        /// the agent's regional endpoint; a null configured license never forces re-initialization.
        /// </summary>
        private bool ClientLicenseConfigurationIsChanged => Configuration.ClientLicense != null && Configuration.ClientLicense != PersistenceManager.GetLicense(_wrapper.RegionalEndpoint.EndpointUrl);
        private bool CountryCodeChanged => DeviceLocaleManager.CountryCode != _wrapper.CountryCode;
        private bool CanReInitialize => _wrapper != null;
        /// <summary>
        /// Any one difference is enough; the checks are evaluated left to right and stop at the
        /// first true one.
        /// </summary>
        private bool ReInitializationIsNeeded => ClientLicenseConfigurationIsChanged || EndpointDiscoveryServiceUriChanged || CloudEnvironmentChanged || CountryCodeChanged;
        /// <summary>
        /// The order matters: the old agent is removed before the feature objects reset, and
        /// availability is announced both after the reset and after registration.
        /// </summary>
        private async Task ReInitialize()
        {
            Logger.Trace("ReInitialize started");
            
            // Disposal takes the agent lock, so it cannot overlap agent creation inside
            // GetCloudAgent.
            await LockCloudAgentsAndDetachAndDisposeWrapperAsync();

            ReInitializeEachCloudBase();

            NotifyUiAndOthersThatCloudAvailabilityChanged();

            try
            {
                // Registration failures are logged, not rethrown, so the second notification and
                // the license clearing still run.
                await PerformRegistrationAsync();
            }
            catch (Exception e)
            {
                LogErrorDuringRegistration(e);
            }

            NotifyUiAndOthersThatCloudAvailabilityChanged();

            // Runs whether registration succeeded or failed.
            ClearClientLicenseConfigurationOnConfigurationManager();

            Logger.Trace("ReInitialize finished");
        }
        private async Task LockCloudAgentsAndDetachAndDisposeWrapperAsync()
        {
            using (await _cloudAgentLock.LockAsync())
            {
                // Logging must come before disposal, because the change predicates read the agent
                // that is about to be released.
                LogWhatWillBeChangedByReInitialize();
                DetachAndDisposeWrapper();
            }
        }
        private void ReInitializeEachCloudBase()
        {
            _cloudBases.ForEach(cb =>
            {
                cb.ReInitialize();
            });
        }
        private void LogWhatWillBeChangedByReInitialize()
        {
            // Returns early because each predicate dereferences _wrapper.
            if (_wrapper == null)
                return;

            if(EndpointDiscoveryServiceUriChanged)
                Logger.Trace("Changing cloud url from '{0}' to '{1}'", _wrapper.EndpointDiscoveryServiceUri, Configuration.EndpointDiscoveryServiceUrl);

            if(ClientLicenseConfigurationIsChanged)
                Logger.Trace("Changing Client License");
        }
        private void LogErrorDuringRegistration(Exception ex)
        {
            Logger.Warn(ex, "Error occured during registration");

            // The agent was disposed before registration, so these detailed warnings appear only
            // if an agent exists again at this point; otherwise only the general warning above is
            // logged.
            if (_wrapper == null)
                return;

            if (EndpointDiscoveryServiceUriChanged)
                Logger.Warn(ex, "Error changing the cloud url");

            if (ClientLicenseConfigurationIsChanged)
                Logger.Warn(ex, "Error changing the client license");
        }
        private void DetachAndDisposeWrapper()
        {
            // The handler is detached before disposal, so a revocation from the old agent can no
            // longer change availability. _wrapper is set to null in either case, which makes
            // repeated calls no-ops.
            if (_wrapper != null)
            {
                _wrapper.LicenseRevoked -= Wrapper_LicenseRevoked;
                _wrapper.Dispose();
            }
            _wrapper = null;
        }
        private void NotifyUiAndOthersThatCloudAvailabilityChanged()
        {
            _cloudConsent.NotifyCloudAvailability();
        }
        private async Task PerformRegistrationAsync()
        {
            await _cloudRegister.PerformRegistration();
        }
        private void ClearClientLicenseConfigurationOnConfigurationManager()
        {
            ConfigurationManager.ClearClientLicense();
        }
    }
}

/*
 * Acts as the root of the cloud layer. It owns one instance of each feature object, exposes them
 * through the ICloudManager properties and forwards two events to them. It also lazily creates a
 * single shared ICloudAgent. Initialize must run before the agent or the dependency properties are
 * used, because it resolves the services from Singleton and then re-initializes every registered
 * CloudBase. When the configured cloud URL changes, the current agent is disposed under an async
 * lock, each base is reset, and registration is run again, so the next GetCloudAgent call builds
 * an agent for the new URL.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Common.ErrorHandling;
using Common.Logging;
using Persistence;

namespace Cloud
{
    internal class CloudManager : ICloudManager
    {
        /// <summary>
        /// The current cloud agent. It is null until GetCloudAgent first creates it and again after
        /// a URL change, and it is only assigned or cleared while _cloudAgentLock is held.
        /// </summary>
        private ICloudAgent _wrapper;

        private readonly ICloudAgentCreator _cloudAgentCreator;
        private readonly AsyncLock _cloudAgentLock;

        /// <summary>
        /// Filled through RegisterCloudBase. Initialize and HandleCloudURIChanged call ReInitialize
        /// on every entry.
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

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudManager>();

        internal Model.Configuration.ConfigurationManager ConfigurationManager { get; private set; }
        internal INetworkMonitor NetworkMonitor { get; private set; }
        internal IFileSystemAdapter FileSystemAdapter { get; private set; }
        internal Common.ErrorHandling.LogManager LogManager { get; private set; }
        internal IPersistenceManager PersistenceManager { get; private set; }
        internal Model.IHearingModel HearingModel { get; private set; }
        internal Model.Configuration.ConfigurationData Configuration { get { return ConfigurationManager.Configuration; } }

        public CloudManager() : this(new DefaultCloudAgentCreator())
        {
        }

        /// <summary>
        /// Each feature object receives this manager. The dependency properties stay null until
        /// Initialize has run.
        /// </summary>
        public CloudManager(ICloudAgentCreator creator)
        {
            _cloudAgentCreator = creator;
            _cloudBases = new List<CloudBase>();
            _cloudAgentLock = new AsyncLock();

            _cloudADL = new CloudADL(this);
            _cloudRSR = new CloudRSR(this);
            _cloudRFT = new CloudRFT(this);
            _cloudRFU = new CloudRFU(this);
            _cloudFR = new CloudFR(this);
            _cloudDHR = new CloudDHR(this);
            _cloudRegister = new CloudRegister(this);
            _cloudConsent = new CloudConsent(this);
            _cloudRegisterHandler = new CloudRegisterHandler(this);
            _cloudTransducer = new CloudTransducer(this);
            _cloudRendezvous = new CloudRendezvous(this);
        }

        public String MobileDeviceId { get { return _cloudRegister.MobileDeviceId; } }
        public ICloudADL ADL { get { return _cloudADL; } }
        public ICloudConsent Consent { get { return _cloudConsent; } }
        public ICloudDHR DHR { get { return _cloudDHR; } }
        public ICloudFR FR { get { return _cloudFR; } }
        public ICloudRegister Register { get { return _cloudRegister; } }
        public ICloudRFT RFT { get { return _cloudRFT; } }
        public ICloudRFU RFU { get { return _cloudRFU; } }
        public ICloudRSR RSR { get { return _cloudRSR; } }
        public ICloudTransducer Transducer { get { return _cloudTransducer; } }
        public ICloudRendezvous Rendezvous { get { return _cloudRendezvous; } }
        public event EventHandler CloudAvailabilityChanged { add { _cloudConsent.CloudAvailabilityChanged += value; } remove { _cloudConsent.CloudAvailabilityChanged -= value; } }
        public event EventHandler AppRegisteredInCloud { add { _cloudRegister.AppRegisteredInCloud += value; } remove { _cloudRegister.AppRegisteredInCloud -= value; } }
        public AppRegistrationInfo CurrentRegistrationInfo { get; set; }
        /// <summary>
        /// Reads NetworkMonitor, so it needs Initialize to have completed first.
        /// </summary>
        public Boolean IsCloudAvailable { get { return NetworkMonitor.IsNetworkAvailable; } }

        public CyveZo.XPlatform.CloudCommonData.Models.RemoteFineTuningRatingsModel RemoteFineTuningRatingsModel { get { return _cloudFR.RemoteFineTuningRatingsModel; } }

        internal async Task<Object> Initialize()
        {
            logger.Trace("Cloud Initializing");
            NetworkMonitor = await Singleton.Get<INetworkMonitor>();
            FileSystemAdapter = await Singleton.Get<IFileSystemAdapter>();
            PersistenceManager = await Singleton.Get<IPersistenceManager>();
            HearingModel = await Singleton.Get<Model.IHearingModel>();
            LogManager = await Singleton.Get<Common.ErrorHandling.LogManager>();
            ConfigurationManager = await Singleton.Get<Model.Configuration.ConfigurationManager>();
            // The handler is attached before the bases are re-initialized, so a configuration
            // change raised afterwards still reaches HandleCloudURIChanged.
            ConfigurationManager.ConfigurationChanged += HandleCloudURIChanged;
            _cloudBases.ForEach(cb => cb.ReInitialize());
            logger.Trace("Cloud Initialized");
            return this;
        }

        internal void RegisterCloudBase(CloudBase cloudBase)
        {
            _cloudBases.Add(cloudBase);
        }

        public async Task RegisterAppAsync(AppRegistrationInfo info)
        {
            // A null info throws ArgumentNullException before any registration state is touched.
            CurrentRegistrationInfo = info ?? throw new ArgumentNullException(nameof(info));
            _cloudRegister.AdjustCurrentRegistrationInfo();
            await _cloudRegisterHandler.RegisterIfPossible(null);
        }

        private async void HandleCloudURIChanged(object sender, EventArgs e)
        {
            // If no agent exists yet, there is nothing to tear down, and the next GetCloudAgent
            // call reads Configuration.CloudUrl anyway.
            if (_wrapper == null) return;

            if (StringComparer.CurrentCultureIgnoreCase.Compare(_wrapper.CloudBaseURI, Configuration.CloudUrl) != 0)
            {
                // Holding the lock stops GetCloudAgent from creating an agent for the old URL
                // while this one is being disposed.
                using (await _cloudAgentLock.LockAsync())
                {
                    logger.Trace("Changing cloud url from '{0}' to '{1}'", _wrapper?.CloudBaseURI, Configuration.CloudUrl);
                    if (_wrapper != null)
                    {
                        _wrapper.LicenseRevoked -= Wrapper_LicenseRevoked;
                        _wrapper.Dispose();
                    }
                    _wrapper = null;
                }
                // The bases are reset outside the lock. Consent is then notified once after the
                // reset and once more after registration succeeds.
                _cloudBases.ForEach(cb => cb.ReInitialize());
                _cloudConsent.NotifyCloudAvailability();
                try
                {
                    await _cloudRegister.PerformRegistration();
                    _cloudConsent.NotifyCloudAvailability();
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Error changing the cloud url from '{0}' to '{1}'");
                }
            }
        }

        private void Wrapper_LicenseRevoked(object sender, EventArgs e)
        {
            // A revoked license sets availability to None.
            _cloudConsent.CloudAvailability = CloudAvailabilityInfo.None;
        }

        internal async Task<ICloudAgent> GetCloudAgent()
        {
            // This is the fast path: an initialized agent is returned without taking the lock.
            // Otherwise the lock is taken and _wrapper is checked again, so concurrent callers
            // create at most one agent. An existing but uninitialized agent is returned as is.
            if (_wrapper?.IsCloudAgentInitialized != true)
            {
                using (await _cloudAgentLock.LockAsync())
                {
                    if (_wrapper == null)
                    {
                        // Without network, NoNetworkException is thrown, and _wrapper stays null
                        // so a later call can retry.
                        if (!NetworkMonitor.IsNetworkAvailable)
                        {
                            throw new NoNetworkException();
                        }
                        logger.Info("Create wrapper for base uri {0}", Configuration.CloudUrl);
                        var wrapper = await _cloudAgentCreator.CreateCloudAgent(this, Configuration);
                        // The handler is subscribed before the agent is published to _wrapper, so
                        // HandleCloudURIChanged can always unsubscribe it.
                        wrapper.LicenseRevoked += Wrapper_LicenseRevoked;
                        _wrapper = wrapper;
                        logger.Trace("Ready: {0}", wrapper.IsCloudAgentInitialized);
                    }
                }
            }
            return _wrapper;
        }
    }
}

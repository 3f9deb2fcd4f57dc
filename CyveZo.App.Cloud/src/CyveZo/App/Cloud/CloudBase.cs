/*
 * Base class for the cloud feature components that share one ICloudManager. The constructor may
 * build a persistent action queue, and when the manager is a CloudManager it registers the
 * instance with it, which lets the getters below reach the sibling components. Outgoing calls go
 * through InvokeCloudCall: according to a CloudCallChecks flag set, it checks the network, demo
 * mode, registration and RFU/ROS consent, then runs the delegate. If the call throws a
 * ConsentException, HandleConsentException notifies every registered base, asks for consent,
 * updates cloud availability and retries the call once on a positive result. Subclasses react to
 * registration and consent events by overriding the empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Common;
using CyveZo.App.Model.Consent;
using CyveZo.App.Persistence;
using CommonErrorHandling = CyveZo.App.Common.ErrorHandling;
using CommonLogging = CyveZo.App.Common.Logging;

namespace CyveZo.App.Cloud
{
    internal class CloudBase
    {
        private static readonly CommonLogging.ILogger Logger = CommonLogging.LogProvider.LogManager.GetLogger<CloudBase>();

        protected readonly ICloudManager _manager;
        protected readonly IPersistenceManager _persistenceManager;
        protected readonly IHearingModel _hearingModel;
        protected readonly INetworkMonitor _networkMonitor;
        protected readonly IFileSystemAdapter _fileSystemAdapter;
        protected readonly ConfigurationManager _configurationManager;
        protected readonly CommonErrorHandling.LogManager _logManager;

        /// <summary>
        /// Stays null when the constructor gets a null or empty queue name; ProcessActions then
        /// does no work.
        /// </summary>
        protected CloudActionQueue ActionQueue { get; set; }

        /// <summary>
        /// Registration is judged only by a non-empty MobileDeviceId on the manager.
        /// </summary>
        internal bool IsRegistered => !string.IsNullOrEmpty(_manager.MobileDeviceId);
        /// <summary>
        /// Compares the persisted app version with the version in the current registration's device
        /// info, and reads both members without a null check.
        /// </summary>
        internal bool HasAppVersionChanged => _persistenceManager.getAppVersion() != GetCurrentRegistrationInfo().DeviceInfo.AppVersion;

        internal CloudBase(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel,
            INetworkMonitor networkMonitor, ConfigurationManager configurationManager,
            CommonErrorHandling.LogManager logManager, IFileSystemAdapter fileSystemAdapter, string actionQueueName)
        {
            _manager = manager;
            _persistenceManager = persistenceManager;
            _hearingModel = hearingModel;
            _networkMonitor = networkMonitor;
            _logManager = logManager;
            this._fileSystemAdapter = fileSystemAdapter;

            if (!string.IsNullOrEmpty(actionQueueName))
            {
                ActionQueue = new CloudActionQueue(_persistenceManager, actionQueueName);
            }

            // This runs inside the base constructor, so the manager receives the instance before
            // any subclass constructor body has run.
            if (_manager is CloudManager cloudManager)
            {
                cloudManager.RegisterCloudBase(this);
            }
        }

        /// <summary>
        /// This accessor and the other Get* accessors below only work when the manager is the
        /// concrete CloudManager; any other ICloudManager implementation gets an
        /// InvalidStateException.
        /// </summary>
        protected Task<ICloudAgent> GetCloudAgent()
        {
            if (_manager is CloudManager cloudManager)
            {
                return cloudManager.GetCloudAgent();
            }

            throw new InvalidStateException();
        }

        protected CloudRegister GetCloudRegister()
        {
            if (_manager is CloudManager cloudManager)
            {
                return cloudManager._cloudRegister;
            }

            throw new InvalidStateException();
        }

        protected CloudConsent GetCloudConsent()
        {
            if (_manager is CloudManager cloudManager)
            {
                return cloudManager._cloudConsent;
            }

            throw new InvalidStateException();
        }

        protected List<CloudBase> GetCloudBases()
        {
            if (_manager is CloudManager cloudManager)
            {
                // Returns the manager's own list, so callers see and change the same list the
                // manager holds.
                return cloudManager._cloudBases;
            }

            throw new InvalidStateException();
        }

        protected CloudRegisterHandler GetCloudRegisterHandler()
        {
            if (_manager is CloudManager cloudManager)
            {
                return cloudManager._cloudRegisterHandler;
            }

            throw new InvalidStateException();
        }

        protected CloudFR GetCloudFR()
        {
            if (_manager is CloudManager cloudManager)
            {
                return cloudManager._cloudFR;
            }

            throw new InvalidStateException();
        }

        protected ConfigurationData GetConfiguration()
        {
            if (_manager is CloudManager cloudManager)
            {
                return cloudManager.Configuration;
            }

            throw new InvalidStateException();
        }

        protected AppRegistrationInfo GetCurrentRegistrationInfo() {
            return _manager.CurrentRegistrationInfo;
        }

        internal Task ProcessActions()
        {
            // Without a queue the returned task is already completed, so callers can await it
            // either way.
            return ActionQueue?.ProcessActionsAsync(this) ?? Task.FromResult<object>(null);
        }

        internal void VerifyCanLogData()
        {
            if(!GetCloudConsent().CloudAvailability.CanLogData) {
                throw new InvalidOperationException("Sending statistics data is not allowed when neither ROS nor RFU is available");
            }
        }

        internal delegate Task CloudCall();
        internal delegate Task<T> CloudCall<T>();

        /// <summary>
        /// By default a call needs registration plus both RFU and ROS consent. AllowDemoMode is not
        /// in this set, so demo mode blocks the call unless a subclass overrides this or a caller
        /// passes the flag.
        /// </summary>
        internal virtual CloudCallChecks DefaultChecks => CloudCallChecks.Registered | CloudCallChecks.RFUConsent | CloudCallChecks.ROSConsent;

        internal Task InvokeCloudCall(CloudCall cloudCall)
        {
            // Wraps the void call in one that returns a bool, so a single generic path does the
            // checks and the consent handling; the true value is discarded.
            return InvokeCloudCall<bool>(async () =>
            {
                await cloudCall();
                return true;
            }, this.DefaultChecks);
        }

        internal Task InvokeCloudCall(CloudCall cloudCall, CloudCallChecks checks)
        {
            return InvokeCloudCall<bool>(async () =>
            {
                await cloudCall();
                return true;
            }, checks);
        }

        internal Task<T> InvokeCloudCall<T>(CloudCall<T> cloudCall)
        {
            return InvokeCloudCall<T>(cloudCall, this.DefaultChecks);
        }

        internal async Task<T> InvokeCloudCall<T>(CloudCall<T> cloudCall, CloudCallChecks checks)
        {
            try
            {
                // The network test does not depend on any flag and comes first, so without a
                // network NoNetworkException wins over every other check, even when checks is
                // empty.
                if (!_networkMonitor.IsNetworkAvailable)
                {
                    throw new NoNetworkException();
                }
                if (_hearingModel.DemoMode && !checks.HasFlag(CloudCallChecks.AllowDemoMode)) {
                    throw new CloudException("Cannot submit anything in demo mode");
                }
                if (checks.HasFlag(CloudCallChecks.Registered) && !this.IsRegistered) {
                    throw new CloudException("Call requires a registration, but none is provided");
                }
                // The test is a comparison with true, so any value other than true fails the
                // check.
                if (checks.HasFlag(CloudCallChecks.RFUConsent) && this.GetCloudConsent().CloudAvailability.IsRfuAvailable != true) {
                    throw new CloudException("RFU Consent is required for the call");
                }
                if (checks.HasFlag(CloudCallChecks.ROSConsent) && this.GetCloudConsent().CloudAvailability.IsRosAvailable != true) {
                    throw new CloudException("ROS Consent is required for the call");
                }

                return await cloudCall();
            }
            catch (ConsentException consentEx)
            {
                Logger.Warn(consentEx, "RegisterAppAsync failed to update consent with exception");
                Logger.Trace("RegisterAppAsync is requesting consent via ConsentManager for state '{0}'", consentEx.State);
                return await HandleConsentException(cloudCall, consentEx);
            }
        }

        protected virtual async Task<T> HandleConsentException<T>(CloudCall<T> cloudCall, ConsentException consentEx) {
            ConsentResult consentResult;
            try {
                // Every registered base, this one included, gets ConsentNeeded before the request.
                // An exception from the notifications or from the request is treated as
                // ConsentResult.Unknown.
                GetCloudBases().ForEach(e => e.ConsentNeeded());
                consentResult = await GetCloudConsent().RequestConsentAsync(consentEx.State);
            }
            catch (Exception)
            {
                consentResult = ConsentResult.Unknown;
            }

            // Example: TimedOut sets availability to false, breaks out, and ends in the
            // CloudException below. FittingConsentProvided sets it to true and retries the call.
            switch (consentResult)
            {
                case ConsentResult.RosDeclined:
                case ConsentResult.RosError:
                case ConsentResult.TimedOut:
                case ConsentResult.Unknown:
                    Logger.Trace("Request for consent ended with result '{0}'. Disabling all ROS features.", consentResult);
                    GetCloudConsent().UpdateCloudAvailability(false, ConsentOrigin.UserInitiated, null);
                    break;
                case ConsentResult.ProvidingConsent:
                case ConsentResult.QuestionareConsentProvided:
                case ConsentResult.FittingConsentProvided:
                    Logger.Trace("Request for consent ended with result '{0}'. Enabling RFU feature.", consentResult);
                    GetCloudConsent().UpdateCloudAvailability(true, ConsentOrigin.UserInitiated, null);
                    // The retry calls the delegate directly, so the checks are not repeated, and a
                    // second ConsentException from it is not caught here.
                    return await cloudCall();
                case ConsentResult.PartialConsentProvided:
                    Logger.Trace("Pending user input for consent", consentResult);
                    // Rethrows the original exception, so the caller learns that consent is still
                    // pending rather than refused.
                    throw consentEx;
                default:
                    throw new NotSupportedException($"The consent result '{consentResult}' is not supported", consentEx);
            }
            throw new CloudException("Consent was not granted");
        }

        /// <summary>
        /// Empty by default, so a subclass overrides only the notifications it needs. Of these
        /// hooks, this class itself calls only ConsentNeeded, from HandleConsentException.
        /// </summary>
        internal virtual void CloudRegistering()
        {
        }
        internal virtual void CloudRegistrated()
        {
        }
        internal virtual void CloudNotRegistered()
        {
        }
        internal virtual void ConsentChanging()
        {
        }
        internal virtual void ConsentNeeded()
        {
        }
        internal virtual void ReInitialize()
        {
        }
        internal virtual void RegistrationChanged(AppRegistrationInfo oldInfo, AppRegistrationInfo newInfo)
        {
        }
    }
}

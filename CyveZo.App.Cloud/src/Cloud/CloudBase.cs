/*
 * Shared base for cloud feature classes. Each instance registers itself with a CloudManager when
 * constructed and reads registration, persistence, hearing model and configuration through it.
 * Cloud calls go through InvokeCloudCall, which checks network, demo mode, registration and
 * consents in that order before running the delegate. A ConsentException from the call starts a
 * consent request that notifies every registered base, updates cloud availability, and then either
 * retries the call once or fails. Virtual no-op hooks let subclasses react to registration and
 * consent events.
 */
using Common;
using Model;
using Model.Configuration;
using Persistence;
using System;
using System.Threading.Tasks;
using Common.Logging;
using Model.Consent;

namespace Cloud {
  internal class CloudBase {
    private static readonly ILogger logger = LogProvider.LogManager.GetLogger<CloudBase>();

    internal readonly CloudManager _manager;

    internal AppRegistrationInfo CurrentRegistrationInfo { get { return _manager.CurrentRegistrationInfo; } }
    internal IPersistenceManager PersistenceManager { get { return _manager.PersistenceManager; } }
    internal IHearingModel HearingModel { get { return _manager.HearingModel; } }
    internal ConfigurationManager ConfigurationManager { get { return _manager.ConfigurationManager; } }
    internal ConfigurationData Configuration { get { return ConfigurationManager.Configuration; } }

    internal CloudActionQueue ActionQueue { get; set; }
    /// <summary>
    /// Registration is judged only by the manager's mobile device id being non-empty.
    /// </summary>
    internal bool IsRegistered { get { return !string.IsNullOrEmpty(_manager.MobileDeviceId); } }

    internal CloudBase(CloudManager manager) {
      _manager = manager;
      // Registering here is what lets HandleConsentException reach this instance's ConsentNeeded
      // when any base hits a consent error.
      _manager.RegisterCloudBase(this);
    }

    internal Task<ICloudAgent> GetCloudAgent() {
      // A null manager or a null task from it both end in InvalidStateException.
      var cloudAgent = _manager?.GetCloudAgent();
      if (cloudAgent == null)
        throw new InvalidStateException();
      return cloudAgent;
    }

    internal Task ProcessActions() {
      // Without an action queue this returns an already completed task.
      return ActionQueue?.ProcessActionsAsync(this) ?? Task.FromResult((object)null);
    }

    internal void VerifyCanLogData() {
      if (!_manager._cloudConsent.CloudAvailability.CanLogData)
        throw new InvalidOperationException("Sending statistics data is not allowed when neither ROS nor RFU is available");
    }

    /// <summary>
    /// By default a call needs registration and both consents, and it is refused in demo mode
    /// because AllowDemoMode is not set.
    /// </summary>
    internal virtual CloudCallChecks DefaultChecks { get { return CloudCallChecks.Registered | CloudCallChecks.RFUConsent | CloudCallChecks.ROSConsent; } }

    internal delegate Task CloudCall();
    internal Task InvokeCloudCall(CloudCall cloudCall) {
      // The call is wrapped to return a bool so that every overload shares the single generic
      // check path.
      return InvokeCloudCall<bool>(async () => { await cloudCall(); return true; }, DefaultChecks);
    }

    internal Task InvokeCloudCall(CloudCall cloudCall, CloudCallChecks checks) {
      return InvokeCloudCall<bool>(async () => { await cloudCall(); return true; }, checks);
    }

    internal delegate Task<T> CloudCall<T>();
    internal Task<T> InvokeCloudCall<T>(CloudCall<T> cloudCall) {
      return InvokeCloudCall<T>(cloudCall, DefaultChecks);
    }

    internal async Task<T> InvokeCloudCall<T>(CloudCall<T> cloudCall, CloudCallChecks checks) {
      try {
        // The network is checked first, so an offline device gets NoNetworkException even when
        // later checks would also fail.
        if (!_manager.NetworkMonitor.IsNetworkAvailable)
          throw new NoNetworkException();

        if (_manager.HearingModel.DemoMode && !checks.HasFlag(CloudCallChecks.AllowDemoMode))
          throw new CloudException("Cannot submit anything in demo mode");

        if (checks.HasFlag(CloudCallChecks.Registered) && !IsRegistered)
          throw new CloudException("Call requires a registration, but none is provided");

        // The test is != true, so only an explicit true lets the call pass.
        if (checks.HasFlag(CloudCallChecks.RFUConsent) && _manager._cloudConsent.CloudAvailability.IsRfuAvailable != true)
          throw new CloudException("RFU Consent is required for the call");

        if (checks.HasFlag(CloudCallChecks.ROSConsent) && _manager._cloudConsent.CloudAvailability.IsRosAvailable != true)
          throw new CloudException("ROS Consent is required for the call");

        return await cloudCall();
      }
      catch (Model.Consent.ConsentException e) {
        logger.Warn(e, "RegisterAppAsync failed to update consent with exception");
        logger.Trace("RegisterAppAsync is requesting consent via ConsentManager for state '{0}'", e.State);
        // Only ConsentException is handled here; the other exceptions, including the check
        // failures above, reach the caller unchanged.
        return await HandleConsentException(cloudCall, e);
      }
    }

    protected virtual async Task<T> HandleConsentException<T>(CloudCall<T> cloudCall, ConsentException consentEx) {
      ConsentResult consentResult;
      try {
        // Every registered base, this one included, is told consent is needed before the request
        // starts.
        _manager._cloudBases.ForEach(e => {
          e.ConsentNeeded();
        });
        consentResult = await _manager._cloudConsent.RequestConsentAsync(consentEx.State);
      }
      catch (Exception) {
        // Any exception from the notifications or the request is treated like a Failed result,
        // which disables cloud availability.
        consentResult = ConsentResult.Failed;
      }

      switch (consentResult) {
        case ConsentResult.Failed:
        case ConsentResult.NotAvailable:
        case ConsentResult.PersonalInfoNotEdited:
        case ConsentResult.UserAborted:
        case ConsentResult.NotStarted:
        case ConsentResult.RemoveImplicitMissing:
        case ConsentResult.RemoveImplicitExisting:
          logger.Trace("Request for consent ended with result '{0}'. Disabling all ROS features.", consentResult);
          _manager._cloudConsent.UpdateCloudAvailability(false, ConsentOrigin.User);
          break;
        case ConsentResult.Accepted:
        case ConsentResult.AcceptCached:
        case ConsentResult.PersonalInfoEditedAndAccepted:
        case ConsentResult.AcceptImplicitMissing:
        case ConsentResult.AcceptDeliberateMissing:
        case ConsentResult.AcceptImplicitExisting:
        case ConsentResult.AcceptDeliberateWithdrawnNoRegistration:
        case ConsentResult.ConsentRenewedAndRegistered:
        case ConsentResult.RegisteredConsentRenewal:
          logger.Trace("Request for consent ended with result '{0}'. Enabling RFU feature.", consentResult);
          _manager._cloudConsent.UpdateCloudAvailability(true, ConsentOrigin.User);
          // The call is retried once without the checks being run again, and outside
          // InvokeCloudCall's try, so a second ConsentException goes to the caller.
          return await cloudCall();
        case ConsentResult.InProcess:
          logger.Trace("Pending user input for consent", consentResult);
          throw consentEx;
        default:
          // Results not listed above end up here, with the original consent exception kept as the
          // inner exception.
          throw new NotSupportedException("The consent result '" + consentResult.ToString() + "' is not supported", consentEx);
      }

      // Reached only after the denial results have disabled availability and left the switch.
      throw new CloudException("Consent was not granted");
    }

    /// <summary>
    /// The hooks from here down have empty default bodies, so subclasses override only the ones
    /// they need.
    /// </summary>
    internal virtual void CloudRegistering() {
    }

    internal virtual void CloudRegistrated() {
    }

    internal virtual void CloudNotRegistered() {
    }

    internal virtual void ConsentChanging() {
    }
    internal virtual void ConsentNeeded() {
    }

    internal virtual void ReInitialize() {
    }

    internal virtual void RegistrationChanged(AppRegistrationInfo oldInfo, AppRegistrationInfo newInfo) {
    }
  }
}

/*
 * Handles patient consent with the cloud backend and turns consent results into a cloud
 * availability value that is saved and announced through CloudAvailabilityChanged. Each cloud call
 * runs through InvokeCloudCall, fetches the agent and the current registration info, and maps the
 * backend answer to a ConsentInfo. Submit and update first call ConsentChanging on every cloud
 * base. They then build left and right instrument models and proceed only when every instrument
 * info reports connected. Afterwards they may register through the register handler under a shared
 * lock, then recompute availability. While registration is in the Registering state, availability
 * changes are saved at once, but the event is deferred through a pending flag until a later load,
 * registration outcome or consent request releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.App.Cloud.Extensions;
using CyveZo.App.Common;
using CyveZo.App.Common.ErrorHandling;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Model.Consent;
using CyveZo.App.Persistence;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Bluetooth.BleIdentifier;
using CyveZo.XPlatform.Cloud;
using CyveZo.XPlatform.CloudAgentMobile.Helpers;
using CyveZo.XPlatform.CloudAgentMobile.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using ConsentStatus = CyveZo.XPlatform.CloudCommonData.ConsentStatus;
using Newtonsoft.Json;

namespace CyveZo.App.Cloud
{
	class CloudConsent : CloudBase, ICloudConsent
	{
		static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudConsent>();

		/// <summary>
		/// Backing field for CloudAvailability; LoadCloudAvailability, ReInitialize and both
		/// registration callbacks assign or read it directly, bypassing the setter's save and
		/// event.
		/// </summary>
		CloudAvailabilityInfo _cloudAvailability;
		/// <summary>
		/// Shared by UpdateConsent and SubmitConsent, so registration attempts started from either
		/// consent path go through the same lock.
		/// </summary>
		readonly AsyncLock _submitConsentRegisterLock = new AsyncLock();
		/// <summary>
		/// Pending-event flag: set by the setter while registration is Registering, then cleared
		/// and acted on once by LoadCloudAvailability, CloudRegistrated, CloudNotRegistered or
		/// RequestConsentAsync.
		/// </summary>
		bool _invokeCloudAvailabilityChanged = false;

		/// <summary>
		/// Calls that pass no checks of their own need both registration and RFU consent; the
		/// consent readers below override this with Registered alone.
		/// </summary>
		internal override CloudCallChecks DefaultChecks => CloudCallChecks.Registered | CloudCallChecks.RFUConsent;

		public CloudAvailabilityInfo CloudAvailability
		{
			get { return _cloudAvailability; }
			set
			{
				// The comparison is by reference, so a separate instance carrying the same flags
				// still counts as a change and is saved and announced.
				if (ReferenceEquals(value, _cloudAvailability))
					return;

				Logger.Debug("Cloud availability changed from {0} to {1}", _cloudAvailability, value);
				_cloudAvailability = value;
				// The field must be assigned first because SaveCloudAvailability reads the flags
				// back through this property.
				SaveCloudAvailability();

				try
				{
					// While registration is in progress the event is held back and only the
					// pending flag is set; the new value is already saved by then.
					if (GetCloudRegisterHandler()._currentState != CloudManagerRegistrationState.Registering)
					{
						Logger.Trace($"Invoking CloudAvailabilityChanged");
						CloudAvailabilityChanged?.Invoke(_manager, EventArgs.Empty);
					}
					else
					{
						_invokeCloudAvailabilityChanged = true;
					}
				}
				catch (Exception e)
				{
					Logger.Error(e, "Error calling cloud availability changed");
					// Rethrown so the assigning caller sees the failure, although the new value
					// has already been stored and saved.
					throw;
				}
			}
		}

		public event EventHandler CloudAvailabilityChanged;

		internal CloudConsent (ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
			: base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter)
		{
		}

		public Task<ConsentInfo> GetLatestConsentAsync(string storeId, string hcpId)
		{
			// No checks are passed, so DefaultChecks apply and the call needs both registration
			// and RFU consent.
			return InvokeCloudCall(async () =>
			{
				var agent = await GetCloudAgent();
				var info = GetCurrentRegistrationInfo();

				return (await agent.GetLatestConsentAsync(
					info.DeviceInfo.UILanguage,
					info.HIRightModel,
					info.HILeftModel,
					_manager.MobileDeviceId,
					hcpId,
					storeId
					)).ToConsentInfo();
			});
		}

		public Task<ConsentInfo> GetPatientConsentedInfoAsync()
		{
			return InvokeCloudCall(async () =>
			{
				var agent = await GetCloudAgent();
				var info = GetCurrentRegistrationInfo();
				// The right model is preferred; the left one is used only when the right is null.
				var hi = info.HIRightModel ?? info.HILeftModel;

				Logger.Trace("GetPatientConsentedInfoAsync – deviceId: \"{0}\", hi: \"{1}\"", _manager.MobileDeviceId, new LogArgumentDeferred(() => JsonConvert.SerializeObject(hi)));
				return (await agent.GetPatientConsentedInfoAsync(_manager.MobileDeviceId, hi)).ToConsentInfo();
			}, CloudCallChecks.Registered);
		}

		public Task<ConsentInfo> GetPatientConsentStatusAsync()
		{
			return InvokeCloudCall(async () =>
			{
				var agent = await GetCloudAgent();
				var hi = GetCurrentRegistrationInfo().HIRightModel ?? GetCurrentRegistrationInfo().HILeftModel;

				Logger.Trace("GetPatientConsentStatusAsync – deviceId: \"{0}\", hi: \"{1}\"", _manager.MobileDeviceId, new LogArgumentDeferred(() => JsonConvert.SerializeObject(hi)));
				return (await agent.GetPatientConsentStatusAsync(_manager.MobileDeviceId, hi)).ToConsentInfo();
			}, CloudCallChecks.Registered);
		}

		public Task UpdateConsent(IConsentResponse consentResponse)
		{
			// ConsentChanging runs on every cloud base before InvokeCloudCall is even entered.
			GetCloudBases().ForEach(cb => cb.ConsentChanging());
			return InvokeCloudCall(async () =>
			{
				var agent = await GetCloudAgent();
				var status = consentResponse.ConsentResult.ToConsentStatus();

				await AttachChallengeToHearingInstrumentBeforeConsentOperation(agent, "update consent", async (leftModel, rightModel) =>
				{
					Logger.Trace("UpdatePatientConsentAsync – consentId: \"{0}\", status: \"{1}\", deviceId: \"{2}\", hiRight: \"{3}\", hiLeft: \"{4}\"", consentResponse.ConsentId, status, _manager.MobileDeviceId, new LogArgumentDeferred(() => JsonConvert.SerializeObject(rightModel)), new LogArgumentDeferred(() => JsonConvert.SerializeObject(leftModel)));


					bool success = false;
					// ReConsented is always sent; any other status is sent only when
					// ShouldExecuteUpdateConsent finds it differs from the backend. For example, a
					// user Declined against a backend Accepted is sent, while a user Accepted
					// against a backend ReConsented is not.
					if (status == ConsentStatus.ReConsented || await ShouldExecuteUpdateConsent(status))
					{
						success = await agent.UpdatePatientConsentAsync(consentResponse.ConsentId, status, _manager.MobileDeviceId, rightModel, leftModel);
					}
					// Optional consent needs registration, so registration is attempted first. Its
					// result overwrites success, so the logged result reflects the last call made.
					if (consentResponse.IsServicesGivenByUser)
					{
						if (!IsRegistered)
						{
                            await GetCloudRegisterHandler().RegisterIfPossible(_submitConsentRegisterLock);
						}

						if (IsRegistered)
						{
							success = await agent.UpdateOptionalConsentAsync(consentResponse.ConsentId, consentResponse.OptionalConsent, _manager.MobileDeviceId, rightModel, leftModel);
						}
					}

					// Availability is recomputed from a fresh backend status rather than from the
					// response just sent.
					await UpdateCloudAvailabilityFromConsentStatus();
					Logger.Trace("UpdateConsent result = {0}", success ? "success" : "failure");
				});
			});
		}

		async Task<bool> ShouldExecuteUpdateConsent(ConsentStatus userResponseStatus)
		{
			var patientConsentStatus = await GetPatientConsentedInfoAsync();

			if (userResponseStatus == ConsentStatus.ReConsented)
			{
				return true;
			}

			// A user Accepted while the backend holds ReConsented is treated as no change, so the
			// ReConsented state in the backend is not downgraded.
			var declinedBackendWhenRouWasPopup = userResponseStatus == ConsentStatus.Accepted &&
												 patientConsentStatus.Status == ConsentStatus.ReConsented;

			// if the new status is different than the stored in backend, send it.
			if (userResponseStatus != patientConsentStatus.Status && !declinedBackendWhenRouWasPopup)
			{
				return true;
			}

			return false;
		}

		public Task SubmitConsent(IConsentResponse consentResponse)
		{
			GetCloudBases().ForEach(cb => cb.ConsentChanging());
			return InvokeCloudCall(async () =>
			{
				var agent = await GetCloudAgent();
				var info = GetCurrentRegistrationInfo();
				// The submitted status comes only from IsServicesGivenByUser: true gives Accepted,
				// false gives Declined.
				var consentStatus = consentResponse.IsServicesGivenByUser
					? ConsentStatus.Accepted
					: ConsentStatus.Declined;

				if ((consentStatus == ConsentStatus.Declined) && (!IsRegistered))
				{
					// this is a bit special updating the UI, but otherwise it will show a not available cloud icon in the UI if
					// the user declined on first use, and hence it will not be registered.
					UpdateCloudAvailability(false, ConsentOrigin.Rou, consentResponse);
				}

				await AttachChallengeToHearingInstrumentBeforeConsentOperation(agent, "submit consent", async (leftModel, rightModel) =>
				{
					var patientName = string.Empty;
					// A patient name is sent only for an Nfu-origin acceptance; every other case
					// submits an empty name.
					if (consentResponse.ConsentOrigin == ConsentOrigin.Nfu && consentStatus == ConsentStatus.Accepted)
					{
						patientName = _hearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState().Name;
					}

					// HCP, store, patient GUID, Noah flag and patient id come from consent data
					// read off the instrument in the best available state.
					var consentDataStoredInHi = _hearingModel.CurrentHearingSystem.GetHearingInstrumentWithBestAvailableState().GetPatientConsentData();
					Logger.Trace(
						"SubmitPatientConsent – patientName: \"{0}\", consentId: \"{1}\", hiRight: \"{2}\", hiLeft: \"{3}\", deviceId: \"{4}\", language: \"{5}\", optionalConsent: \"{6}\"",
						patientName,
						consentResponse.ConsentId,
						new LogArgumentDeferred(() => JsonConvert.SerializeObject(rightModel)),
						new LogArgumentDeferred(() => JsonConvert.SerializeObject(leftModel)),
						_manager.MobileDeviceId,
						info.DeviceInfo.UILanguage,
						consentResponse.OptionalConsent);

					string optionalConsentResponse = string.Empty;

					// Optional consent is dropped on decline, so a declined submit always sends an
					// empty optional consent.
					if (consentStatus == ConsentStatus.Accepted)
					{
						optionalConsentResponse = consentResponse.OptionalConsent;
					}

                    var patientModel = await agent.SubmitPatientConsent(
						patientName,
						"N/A",
						consentResponse.ConsentId,
                        consentStatus,
						rightModel,
						leftModel,
						_manager.MobileDeviceId,
                        info.DeviceInfo.UILanguage,
                        optionalConsentResponse,
                        consentDataStoredInHi.HcpId,
                        consentDataStoredInHi.StoreId,
                        consentDataStoredInHi.PatientGuid,
                        consentDataStoredInHi.IsNoahPatient,
                        consentDataStoredInHi.PatientId);

                    // If mobile is positioned at HCP then update RFT
                    if (!string.IsNullOrEmpty(consentDataStoredInHi.HcpId))
                    {
                        await SubmitRftIndicatorToCloud(leftModel, rightModel, agent, patientModel);
                    }

                    // Registration is attempted after every submit unless a registration is
                    // already running.
                    if (GetCloudRegisterHandler()._currentState != CloudManagerRegistrationState.Registering)
					{
                        await GetCloudRegisterHandler().RegisterIfPossible(_submitConsentRegisterLock);
					}

					if (IsRegistered)
					{
						// On acceptance, availability follows the backend's consent status. On
						// decline, it is forced to None and stamped with the user's response.
						if (consentStatus == ConsentStatus.Accepted)
						{
							await UpdateCloudAvailabilityFromConsentStatus();
						}
						else
						{
							UpdateCloudAvailability(false, ConsentOrigin.Rou, consentResponse);
						}
					}
				});
			});
		}

		private static async Task SubmitRftIndicatorToCloud(
			HearingInstrumentDataModel leftModel, 
			HearingInstrumentDataModel rightModel, 
			ICloudAgent agent, 
			PatientModel patientModel)
		{
            // A missing patient, a missing consent, or any status other than Accepted skips the
            // indicator update entirely.
            if (patientModel?.Consent?.Status == ConsentStatus.Accepted)
            {
                // One indicator is chosen for both ears: the left model's value if it yields one,
                // else the right model's, else false.
                var rftIndicator = leftModel?.IsRFTEnabled ?? rightModel?.IsRFTEnabled ?? false;
                await SubmitIfNotNull(leftModel, rftIndicator, agent, patientModel);
                await SubmitIfNotNull(rightModel, rftIndicator, agent, patientModel);
            }
		}

		private static async Task SubmitIfNotNull(
			HearingInstrumentDataModel model, 
			bool rftIndicator, 
			ICloudAgent agent, 
			PatientModel patientModel)
		{
			// A null model or one without an HIID is skipped, so a one-sided system updates only
			// the present instrument.
			if (model?.HIID == null)
			{
				return;
			}
			await agent.UpdateRemoteFineTuningIndicatorAsync(
				model.HIID, 
				model.BTAddress,
				rftIndicator,
				patientModel.PatientID
				);
		}

		/// <summary>
		/// Builds the mobile-device state from the registration info and picks the first left and
		/// right instruments, either of which may be null. It runs the action only when all
		/// instrument infos report connected; otherwise it logs and throws a CloudException such as
		/// "Cannot submit consent as the system isn't fully connected".
		/// </summary>
		async Task AttachChallengeToHearingInstrumentBeforeConsentOperation(
			ICloudAgent agent, string operation,
			Func<HearingInstrumentDataModel, HearingInstrumentDataModel, Task> actionAfterChallengeAddOperation)
		{
			if (actionAfterChallengeAddOperation == null)
			{
				throw new ArgumentNullException(nameof(actionAfterChallengeAddOperation));
			}

			var info = GetCurrentRegistrationInfo();

			IEnumerable<HearingInstrumentInfo> newHearingInstrumentInfos = info.HearingInstrumentInfos;

			MobileDeviceWithHearingInstruments mobileDevState = await GetCurrentRegistrationInfo().ToMobileDeviceWithHI(agent, _manager.MobileDeviceId, newHearingInstrumentInfos);

			var leftModel = mobileDevState.HearingInstruments.FirstOrDefault(item => item.EarSide == EarSide.Left);
			var rightModel = mobileDevState.HearingInstruments.FirstOrDefault(item => item.EarSide == EarSide.Right);


			// All returns true for an empty sequence, so with no instrument infos the action still
			// runs, with both models null.
			if (newHearingInstrumentInfos.All(hi => hi.IsInstrumentsConnected(_hearingModel.CurrentHearingSystem)))
			{
				await actionAfterChallengeAddOperation(leftModel, rightModel);
			}
			else
			{
				Logger.Error(
					"Cannot " + operation + " as the system isn't fully connected");
				throw new CloudException("Cannot " + operation + " as the system isn't fully connected");
			}
		}

		internal void NotifyCloudAvailability()
		{
			// Uses this as the sender, whereas the other raise points pass _manager; it also
			// leaves the pending flag untouched.
			CloudAvailabilityChanged?.Invoke(this, EventArgs.Empty);
		}

		public Task<ConsentInfo> UpdateCloudAvailabilityFromConsentStatus(ConsentModel consentModel = null)
		{
			return InvokeCloudCall(async () =>
			{
				// A supplied consent model avoids a backend round trip; otherwise the status is
				// fetched, which requires registration.
				var info = consentModel != null ? consentModel.ToConsentInfo() : await GetPatientConsentStatusAsync();
				Logger.Trace("IsConsentGiven: {0}, Origin: {1}, Id: {2}", info.IsConsentGiven, info.Origin, info.ConsentId);
				// A newer consent version makes availability off even if consent was given
				// earlier, until the user answers again.
				if (info.IsNewVersionAvailable)
				{
					UpdateCloudAvailability(false, info.Origin);
				}
				else
				{
					UpdateCloudAvailability(info.IsConsentGiven, info.Origin);
				}
				// Analytics availability is set on the instance just assigned, after
				// SaveCloudAvailability ran; the save writes only the ROS and RFU flags.
				CloudAvailability.SetAnalyticsAvailability(info.IsAnalyticsGiven && info.IsConsentGiven);
				return info;
			});
		}

		internal void UpdateCloudAvailability(bool isConsentGiven, ConsentOrigin origin, IConsentResponse response = null)
		{
			// Stays Unknown when consent is given with an origin other than Rou or Nfu.
			CloudAvailabilityInfo availability = CloudAvailabilityInfo.Unknown;
			Logger.Trace("UpdateCloudAvailability – isConsentGiven = {0}, origin = {1}", isConsentGiven, origin);

			var anyRfu = true; // if consent then RFU is always enabled (RFU means consent)

			// The comparisons with true treat a null flag as false, so anyRft is true only when
			// both flags are true.
			var anyRft = GetCloudRegister().IsRosEnabledGlobally == true &&
						 GetCloudRegister().IsRftEnabledForInstruments == true;

			Logger.Trace("UpdateCloudAvailability – anyRfu = always true, anyRft = {0}", anyRft);

			if (isConsentGiven)
			{
				if (origin == ConsentOrigin.Rou)
				{
					availability = CloudAvailabilityInfo.RfuOnly;
				}
				else if (origin == ConsentOrigin.Nfu)
				{
					// Nfu-origin consent yields Get(true, anyRft); Rou-origin consent yields
					// RfuOnly regardless of the RFT flags.
					availability = CloudAvailabilityInfo.Get(anyRfu, anyRft);
				}

				Logger.Trace("UpdateCloudAvailability – Origin = {0}, RFU = {1}, ROS = {2}, Hidden = {3}", origin, availability.IsRfuAvailable, availability.IsRosAvailable, availability.IsHidden);
			}
			else
			{
				Logger.Trace("UpdateCloudAvailability – No consent given, setting cloud availability to none");
				availability = CloudAvailabilityInfo.None;
			}

			// The response fields are applied before assignment, so the setter saves and announces
			// them in one step.
			if (response != null)
			{
				availability.SetAnalyticsAvailability(response.IsAnalyticGivenByUser && isConsentGiven);
				availability.SetLastUserConsent(response.ConsentResult);
			}

			CloudAvailability = availability;
		}

		public bool IsRFUConsentGiven
		{
			get
			{
				// A null RFU flag counts as not given, as does any state before registration.
				return IsRegistered && _cloudAvailability.IsRfuAvailable == true;
			}
		}

		internal void LoadCloudAvailability()
		{
			// Before registration, availability is Hidden without reading the stored flags.
			if (!IsRegistered)
			{
				Logger.Debug("Not yet registered");
				_cloudAvailability = CloudAvailabilityInfo.Hidden;
				return;
			}

			var rosAvailable = jp.GetRosAvailable();
			var rfuAvailable = jp.GetRfuAvailable();

			// Both stored flags must be present; if either is missing, availability falls back to
			// Hidden.
			if (rosAvailable.HasValue && rfuAvailable.HasValue)
			{
				_cloudAvailability = CloudAvailabilityInfo.Get(rfuAvailable.Value, rosAvailable.Value);
				Logger.Debug("Loaded cloud availability {0}", _cloudAvailability);
			}
			else
			{
				Logger.Debug("No cloud availability to load");
				_cloudAvailability = CloudAvailabilityInfo.Hidden;
			}

			// Any event deferred during registration is raised here once the loaded value is in
			// place.
			if (_invokeCloudAvailabilityChanged)
			{
				_invokeCloudAvailabilityChanged = false;
				CloudAvailabilityChanged?.Invoke(_manager, EventArgs.Empty);
			}
		}

		internal void SaveCloudAvailability()
		{
			Logger.Trace("Cloud availability changed -- ROS: {0}, RFU: {1}", CloudAvailability.IsRosAvailable, CloudAvailability.IsRfuAvailable);
			// A null flag is stored as false, so a value with unknown flags reloads later as both
			// flags false.
			jp.SetRosAvailable(CloudAvailability.IsRosAvailable.GetValueOrDefault());
			jp.SetRfuAvailable(CloudAvailability.IsRfuAvailable.GetValueOrDefault());
			jp.FlushUserSettings();
		}

		internal override void ReInitialize()
		{
			base.ReInitialize();
			_cloudAvailability = CloudAvailabilityInfo.Hidden;
			LoadCloudAvailability();
		}

		internal override void CloudRegistrated()
		{
			base.CloudRegistrated();
			// Registration has finished, so an availability change held back during Registering is
			// announced now.
			if (_invokeCloudAvailabilityChanged)
			{
				_invokeCloudAvailabilityChanged = false;
				CloudAvailabilityChanged?.Invoke(_manager, EventArgs.Empty);
			}
		}

		internal override void CloudNotRegistered()
		{
			base.CloudNotRegistered();
			// A failed or absent registration also releases a deferred availability event, so it
			// is not held indefinitely.
			if (_invokeCloudAvailabilityChanged)
			{
				_invokeCloudAvailabilityChanged = false;
				CloudAvailabilityChanged?.Invoke(_manager, EventArgs.Empty);
			}
		}

		internal async Task<ConsentResult> RequestConsentAsync(ConsentState state)
		{
			ConsentResult result = ConsentResult.None;

			try
			{
				// Availability is Unknown while the consent dialog is open. The finally block
				// settles it: None leaves it Unknown, Declined sets None, and any other result
				// keeps whatever the consent flow assigned meanwhile.
				CloudAvailability = CloudAvailabilityInfo.Unknown;
				// Singleton.Get returns a task for the manager, hence the double await.
				result = await (await Singleton.Get<IConsentManager>()).RequestConsentAsync(state, false);
			}
			finally
			{
				// If the request throws, result is still None, so neither availability nor the
				// pending event changes.
				if (result != ConsentResult.None)
				{
					if (result == ConsentResult.Declined)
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

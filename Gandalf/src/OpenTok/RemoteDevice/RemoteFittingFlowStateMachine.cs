using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.OpenTok.SignalProtocol;
using Gandalf.ViewModels;
using Model;
using BLE;
using BLE.XPlatform.RemoteCommunication;
using BLE.XPlatform.RemoteCommunication.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;
using CyveZo.XPlatform.RemoteCommunication.Peripheral;
using MvvmCross.Platform;

namespace Gandalf.OpenTok.RemoteDevice
{
	public class RemoteFittingFlowStateMachine : IDisposable
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RemoteFittingFlowStateMachine>();

		public delegate void StateChangedEventHandler(object source, StateChangedEventArgs e);
		public delegate void StateWillChangeEventHandler(object source, StateChangedEventArgs e);

		const bool AutoBootFromFSW = true;

		/// <summary>
		/// NotStarted - This is the initial state, before any the Fully Remote Fitting is initiated
		/// ReadyToShareBLE - The Fully Remote Fitting session is initiated, but the iPad is not sharing its BLE connection (it has not handed over its connection to the Cloud), but Cloud is ready (it has all the required data and knows about the HI firmware version, etc.) and waits for the iPad to provide the BLE connection - Command type 0 ("HandoverBLE")
		/// SharingBLE - The Fully Remote Fitting session is fully ready, and the iPad is sharing its BLE connection (it has handed over its connection to the Cloud by activating the WebRTC server, then activating its JALVIVIK-WebRTC-Bridge to allow FSW to figure out the CBPeripheral), and FSW is connected to the BLE device through the GRN-Bridge.
		/// EndedSharingBLEAwaitingUserToRebootHI - The JALVIVIK-Bridge has been shut down by FSW because the HI has rebooted.
		/// FinalizedFittingSession - The Fully Remote Fitting session has ended
		/// </summary>
		public enum RemoteFittingFlowState { NotStarted, ReadyToShareBle, SharingBle, EndedSharingBleAwaitingUserToRebootHI, FinalizedFittingSession }

		public RemoteFittingFlowState State { get { return _state; } }
		RemoteFittingFlowState _state = RemoteFittingFlowState.NotStarted;

		readonly IMessageCentral _messageCentral;

		readonly IBLEManager _bleManager;
		readonly IHearingModel _hearingModel;

		// The following properties have to exist as long as we're in the sharingBle state.
		RemoteCommunicationPeripheral _containerPeripheral;
		XBLEManager _xbleManager;
		IHearingInstrumentIdentityProvider _provider;
		WebRTCRemoteChannel _dataChannel;

		bool _isTransitioning = false;
		bool _isFinalizingFittingSession = false;
		RemoteFittingFlowState _transitioningTostate;
		bool _shouldShowPleaseRebootAlertWhenConnected = false;
		bool _expectingFalseRebootDueToResumeConnectionManager = false;

		// Detect re-boot
		bool _leftHiDidDisconnect = false;
		bool _leftHiDidConnect = false;
		bool _rightHiDidDisconnect = false;
		bool _rightHiDidConnect = false;

		bool _didSuspendConnectionManager = false;
		CommandRq _pendingTakeBackBLEConnectionCommandRq;

		RemoteFittingActionInfoManager _remoteFittingActionInfoManager;

		HandShakeInfo _handShakeInfo;

		IMessageReceiver ChatMessageReceiver { get; set; }
		IMessageReceiver HandShakeInfoMessageReceiver { get; set; }
		IMessageReceiver RemoteFittingDataMessageReceiver { get; set; }
		IMessageReceiver CommandRqMessageReceiver { get; set; }
		IMessageReceiver CommandRsMessageReceiver { get; set; }
		IMessageReceiver ActionInfoMessageReceiver { get; set; }

		List<CommandRq> awaitingCommandRqList = new List<CommandRq>();

		bool HasConnectedInstruments
		{
			get { return _hearingModel.LiveHearingSystem.AnyConnectedHearingInstruments(); }
		}

		private bool rebootAlertIsVisible;
		private bool _isDisposed;

		public event EventHandler ReadyToEndCall;

		public RemoteFittingFlowStateMachine(IVideoCallManager videoCallManager, IHearingModel hearingModel, IBLEManager bleManager)
		{
			this._messageCentral = videoCallManager.MessageCentral;
			this._hearingModel = hearingModel;
			this._bleManager = bleManager;

			_remoteFittingActionInfoManager = new RemoteFittingActionInfoManager();
			this._remoteFittingActionInfoManager.SaveProgressChanged += this.RemoteFittingActionInfoManager_SaveProgressChanged;
			this._remoteFittingActionInfoManager.SaveCompleted += this.RemoteFittingActionInfoManager_SaveCompleted;
			this._remoteFittingActionInfoManager.CalibrationStartedChanged += this.RemoteFittingActionInfoManager_CalibrationStartedChanged;
			this._remoteFittingActionInfoManager.CalibrationInProgressChanged += this.RemoteFittingActionInfoManager_CalibrationInProgressChanged;
			this._remoteFittingActionInfoManager.CalibrationEndedChanged += this.RemoteFittingActionInfoManager_CalibrationEndedChanged;
		}

		private void RemoteFittingActionInfoManager_SaveCompleted(object source, RemoteFittingActionInfoManager.ActionInfoSaveCompletedEventArgs e)
		{
			SaveCompleted?.Invoke(source, e);
		}

		private void RemoteFittingActionInfoManager_SaveProgressChanged(object source, RemoteFittingActionInfoManager.ActionInfoSaveProgressChangedEventArgs e)
		{
			SaveProgressChanged?.Invoke(source, e);
		}

		private void RemoteFittingActionInfoManager_CalibrationEndedChanged(object source, RemoteFittingActionInfoManager.ActionInfoCalibrationEndedChangedEventArgs e)
		{
			CalibrationEndedChanged?.Invoke(source, e);
		}

		private void RemoteFittingActionInfoManager_CalibrationInProgressChanged(object source, RemoteFittingActionInfoManager.ActionInfoCalibrationInProgressChangedEventArgs e)
		{
			CalibrationInProgressChanged?.Invoke(source, e);
		}

		private void RemoteFittingActionInfoManager_CalibrationStartedChanged(object source, RemoteFittingActionInfoManager.ActionInfoCalibrationStartedChangedEventArgs e)
		{
			CalibrationStartedChanged?.Invoke(source, e);
		}

		public async void SetupMessageReceiversAsync()
		{
			await ProceedToFittingStateAsync(RemoteFittingFlowState.ReadyToShareBle);

			this.ChatMessageReceiver = new MessageReceiver(DataChannel.ChatMessage);
			this.ChatMessageReceiver.OnMessageReceived += ChatMessageReceiver_MessageReceivedAsync;
			this._messageCentral.Subscribe(ChatMessageReceiver);

			this.HandShakeInfoMessageReceiver = new MessageReceiver(DataChannel.HandShakeInfo);
			this.HandShakeInfoMessageReceiver.OnMessageReceived += HandShakeInfoMessageReceiver_MessageReceived;
			this._messageCentral.Subscribe(this.HandShakeInfoMessageReceiver);

			this.RemoteFittingDataMessageReceiver = new MessageReceiver(DataChannel.RemoteFittingData);
			this.RemoteFittingDataMessageReceiver.OnMessageReceived += RemoteFittingDataMessageReceiver_MessageReceived;
			this._messageCentral.Subscribe(this.RemoteFittingDataMessageReceiver);

			this.CommandRqMessageReceiver = new MessageReceiver(DataChannel.CommandRq);
			this.CommandRqMessageReceiver.OnMessageReceived += CommandRqMessageReceiver_MessageReceived;
			this._messageCentral.Subscribe(this.CommandRqMessageReceiver);

			this.CommandRsMessageReceiver = new MessageReceiver(DataChannel.CommandRs);
			this.CommandRsMessageReceiver.OnMessageReceived += CommandRsMessageReceiver_MessageReceived;
			this._messageCentral.Subscribe(this.CommandRsMessageReceiver);

			this.ActionInfoMessageReceiver = new MessageReceiver(DataChannel.ActionInfoMessage);
			this.ActionInfoMessageReceiver.OnMessageReceived += ActionInfoMessageReceiver_MessageReceived;
			this._messageCentral.Subscribe(this.ActionInfoMessageReceiver);
		}


		public event StateChangedEventHandler DidChangeStateEvent;
		public event StateWillChangeEventHandler WillChangeStateEvent;

		public event RemoteFittingActionInfoManager.ActionInfoSaveProgressChangedEventHandler SaveProgressChanged;
		public event RemoteFittingActionInfoManager.ActionInfoSaveCompletedEventHandler SaveCompleted;

		public event RemoteFittingActionInfoManager.ActionInfoCalibrationStartedChangedEventHandler CalibrationStartedChanged;
		public event RemoteFittingActionInfoManager.ActionInfoCalibrationInProgressChangedEventHandler CalibrationInProgressChanged;
		public event RemoteFittingActionInfoManager.ActionInfoCalibrationEndedChangedEventHandler CalibrationEndedChanged;

		public delegate void CommandRqCallbackDelegate(CommandStatusCode status);

		async Task<bool> ProceedToFittingStateAsync(RemoteFittingFlowState newState, CommandRqCallbackDelegate statusCode = null)
		{
			// Make sure that the FinalizedFittingSession stays finalized
			if (_isFinalizingFittingSession || _state == RemoteFittingFlowState.FinalizedFittingSession)
			{
				ReportStateMachineIsFinalizing(newState);
				statusCode?.Invoke(CommandStatusCode.Failed);
				return false;
			}

			// It should not be possible to request a new state while transitioning
			if (_isTransitioning && newState != RemoteFittingFlowState.FinalizedFittingSession)
			{
				ReportStateMachineIsTransitioningViolation(newState);
				statusCode?.Invoke(CommandStatusCode.Failed);
				return false;
			}

			_isTransitioning = true;
			_transitioningTostate = newState;

			if (newState == RemoteFittingFlowState.ReadyToShareBle)
			{
				if (this._state != RemoteFittingFlowState.NotStarted && this._state != RemoteFittingFlowState.EndedSharingBleAwaitingUserToRebootHI)
				{
					ReportStateMachineViolation(newState);
					FinalizeTransition(newState, false);
					statusCode?.Invoke(CommandStatusCode.Failed);
					return false;
				}

				WillChangeStateEvent?.Invoke(this, new StateChangedEventArgs(newState));

				DeattachToHearingSystem();

				await InitiateRemoteCommunicationIRemoteChannel();

				FinalizeTransition(newState, true);
				statusCode?.Invoke(CommandStatusCode.OK);
				return true;
			}
			else if (newState == RemoteFittingFlowState.SharingBle)
			{
				if (this._state != RemoteFittingFlowState.ReadyToShareBle)
				{
					if (this._state == RemoteFittingFlowState.EndedSharingBleAwaitingUserToRebootHI)
					{
						ShowPleaseRebootAlert();
					}

					ReportStateMachineViolation(newState);
					FinalizeTransition(newState, false);
					statusCode?.Invoke(CommandStatusCode.Failed);
					return false;
				}

				if (!HasConnectedInstruments)
				{
					ReportNoConnectedHearingInstrumentsError(newState);
					FinalizeTransition(newState, false);
					statusCode?.Invoke(CommandStatusCode.NoConnectedHearingInstruments);
					return false;
				}

				WillChangeStateEvent?.Invoke(this, new StateChangedEventArgs(newState));

				await ShareInstruments();

				FinalizeTransition(newState, true);
				statusCode?.Invoke(CommandStatusCode.OK);
				return true;
			}
			else if (newState == RemoteFittingFlowState.EndedSharingBleAwaitingUserToRebootHI)
			{
				if (this._state != RemoteFittingFlowState.SharingBle)
				{
					ReportStateMachineViolation(newState);
					FinalizeTransition(newState, false);
					statusCode?.Invoke(CommandStatusCode.Failed);
					return false;
				}

				WillChangeStateEvent?.Invoke(this, new StateChangedEventArgs(newState));

				EndRemoteCommunicationIRemoteChannel();

				EndSharingOfInstruments();

				ClearDidRebootFlags();
				AttachToHearingSystem();

				_shouldShowPleaseRebootAlertWhenConnected = true;
				await ResumeConnectionManager();

				FinalizeTransition(newState, true);
				statusCode?.Invoke(CommandStatusCode.OK);
				return true;
			}
			else if (newState == RemoteFittingFlowState.FinalizedFittingSession)
			{
				WillChangeStateEvent?.Invoke(this, new StateChangedEventArgs(newState));

				FinalizeFittingSession();
				FinalizeTransition(newState, true);
				statusCode?.Invoke(CommandStatusCode.OK);
				return true;
			}

			ReportStateMachineViolation(newState);
			FinalizeTransition(newState, false);

			statusCode?.Invoke(CommandStatusCode.Failed);

			return false;
		}

		private void FinalizeTransition(RemoteFittingFlowState newState, bool succes)
		{
			if (succes)
			{
				_state = newState;
				logger.Trace("RemoteFittingFlowState = {0}", newState.ToString());

				var e = new StateChangedEventArgs(newState);
				DidChangeStateEvent?.Invoke(this, e);
			}

			_isTransitioning = false;
		}

		private void ReportStateMachineIsFinalizing(RemoteFittingFlowState newState)
		{
			logger.Warn("RemoteFittingFlowStateMachine transition warning: Got a request to transistion to state: {0} while finalizing fitting session", newState);
		}

		private void ReportStateMachineIsTransitioningViolation(RemoteFittingFlowState newState)
		{
			logger.Warn("RemoteFittingFlowStateMachine transition warning: Got a request to transistion to state: {0} during transition from state: {1} to state: {2}", newState, this._state, _transitioningTostate);
		}

		private void ReportStateMachineViolation(RemoteFittingFlowState newState)
		{
			logger.Warn("RemoteFittingFlowStateMachine transition warning: No transition found from state: {0} to state: {1}", this._state, newState);
		}

		private void ReportNoConnectedHearingInstrumentsError(RemoteFittingFlowState newState)
		{
			logger.Warn("RemoteFittingFlowStateMachine transition warning: Got a request to transistion to state: {0}, but has no connected hearing instruments", newState);
		}

		private void ReportMissingHandShakeError(RemoteFittingFlowState newState)
		{
			logger.Warn("RemoteFittingFlowStateMachine transition warning: Got a request to transistion to state: {0}, but did not receive any handshake from FSW", newState);
		}

		private async void ChatMessageReceiver_MessageReceivedAsync(string message)
		{
			var chatMessage = (ChatMessage)BaseSignalDeserializer.DeserializeSignal(DataChannel.ChatMessage, message);

#if DEBUG
			if (chatMessage.Message.Length == 4 && chatMessage.Message.Substring(0, 3) == "$$$")
			{
				var command = chatMessage.Message.Substring(3);

				if (command.ToUpper() == "R")
				{
					await ResumeConnectionManager();
				}
				else if (command.ToUpper() == "F")
				{
					FinalizeFittingSession();
				}
				else if (command.ToUpper() == "S")
				{
					this.ChatMessageReceiver.Send(new ChatMessage("app", _state.ToString()).ToJson());
				}
				else
				{
					long newState;
					long.TryParse(command, out newState);

					if (newState != 0)
					{
						_handShakeInfo = new HandShakeInfo("fsw", "9.9.9", Mvx.GetSingleton<IAppInfo>().AppVersion,
							GetRatFileVersion(), _hearingModel.DemoMode, _hearingModel.CurrentHearingSystem.AnyEnabledTinnitusManagerFeaturesForStdFeaturesPrograms(), true, true);
						var result = await ProceedToFittingStateAsync((RemoteFittingFlowState)newState);
						this.ChatMessageReceiver.Send(new ChatMessage("app", "retval=" + result + ", _isTransitioning=" + _isTransitioning + ", state=" + _state).ToJson());
					}
				}
				return;
			}
#endif
		}

		private void HandShakeInfoMessageReceiver_MessageReceived(string message)
		{
			logger.Info("Received Handshake Info message: {0}");

			var handShakeInfo = (HandShakeInfo)BaseSignalDeserializer.DeserializeSignal(DataChannel.HandShakeInfo, message);

			logger.Trace("handShakeInfo: {0}", handShakeInfo);

			if (handShakeInfo.Sender == "fsw")
			{
				_handShakeInfo = handShakeInfo;

				var appInfo = Mvx.GetSingleton<IAppInfo>();
				this.HandShakeInfoMessageReceiver.Send(new HandShakeInfo("app", "", appInfo.AppVersion, GetRatFileVersion(),
					_hearingModel.DemoMode, _hearingModel.CurrentHearingSystem.AnyEnabledTinnitusManagerFeaturesForStdFeaturesPrograms(), true, true).ToJson());
			}
		}

		private void RemoteFittingDataMessageReceiver_MessageReceived(string message)
		{
			if (_dataChannel == null)
			{
				logger.Error("ERROR: Received RemoteFittingData, but _dataChannel == null");
			}
			else
			{
				this._dataChannel.GotData(message);
			}
		}

		private void CommandRqMessageReceiver_MessageReceived(string message)
		{
			var commandRq = (CommandRq)BaseSignalDeserializer.DeserializeSignal(DataChannel.CommandRq, message);

			if (commandRq.InstructionID == CommandType.HandoverBLE)
			{
				ProceedToFittingStateAsync(RemoteFittingFlowState.SharingBle, statusCode => SendCommandRs(commandRq, statusCode));
			}
			else if (commandRq.InstructionID == CommandType.TakeBackBLEConnection)
			{
				ProceedToFittingStateAsync(RemoteFittingFlowState.EndedSharingBleAwaitingUserToRebootHI, statusCode =>
				{
					if (statusCode == CommandStatusCode.OK)
					{
						_pendingTakeBackBLEConnectionCommandRq = commandRq;
						this.UserDidRebootHIAsync();
					}
					else
					{
						SendCommandRs(commandRq, statusCode);
					}
				});
			}
			else if (commandRq.InstructionID == CommandType.KeepAlive)
			{
				SendCommandRs(commandRq, CommandStatusCode.OK);
			}
		}

		public void InformUserInitiatedEndCall()
		{
			if (State == RemoteFittingFlowState.SharingBle) // hardware is connected
			{
				var requestCommand = new CommandRq("app", CommandType.RebootHI);
				awaitingCommandRqList.Add(requestCommand);
				this.CommandRqMessageReceiver.Send(requestCommand.ToJson());
			}
			else  // there is no connection to the hardware / there is no need to restart
			{
				ReadyToEndCall.Raise(EventArgs.Empty);
			}
		}


		private void CommandRsMessageReceiver_MessageReceived(string message)
		{
			var commandRs = (CommandRs)BaseSignalDeserializer.DeserializeSignal(DataChannel.CommandRs, message);

			var commandRq = awaitingCommandRqList.Where(rq => rq.RqId == commandRs.RqId).FirstOrDefault();
			awaitingCommandRqList.Remove(commandRq);
			if (commandRq == null)
			{
				logger.Error("Received commandRs with no matching commandRq!");
				return;
			}
			if (commandRq.InstructionID == CommandType.RebootHI)
			{
				if (commandRs.StatusCode == CommandStatusCode.OK)
				{
					logger.Debug("FSW did reboot the HI.");
				}
				else
				{
					logger.Error("FSW failed to reboot the HI.");
				}
				//telling that the call could end... in any case.
				ReadyToEndCall.Raise(EventArgs.Empty);
			}
			else logger.Warn("Received a commandRs which was not handled");
		}

		private void ActionInfoMessageReceiver_MessageReceived(string message)
		{
			var xbleManager = this._xbleManager;
			if (xbleManager != null)
			{
				this._remoteFittingActionInfoManager.FoundDevicesCount = xbleManager.FoundDevices.Count();
			}
			this._remoteFittingActionInfoManager.MessageReceived(message);
		}

		private void SendCommandRs(CommandRq commandRq, CommandStatusCode statusCode)
		{
			var commandRs = new CommandRs("app", commandRq.RqId, statusCode);
			this._messageCentral.Send(DataChannel.CommandRs, commandRs.ToJson());
		}

		private async Task InitiateRemoteCommunicationIRemoteChannel()
		{
			logger.Trace("InitiateRemoteCommunicationIRemoteChannel - started");

			this._dataChannel = new WebRTCRemoteChannel(_messageCentral);

			IRemoteCommunicationSerializer serializer = new RemoteCommunicationJalvivikSerializer();
			ISystemSettings sysSettings = null;

			this._containerPeripheral = new RemoteCommunicationPeripheral(this._dataChannel, new XLoggerFactory(), serializer, sysSettings);
			await this._containerPeripheral.InitializeAsync();

			logger.Trace("InitiateRemoteCommunicationIRemoteChannel - ended");
		}

		private async Task ShareInstruments()
		{
			logger.Trace("ShareInstruments - started");

			var connectedInstruments = _hearingModel.LiveHearingSystem.GetConnectedHearingInstruments();

			await SuspendConnectionManager();

			this._xbleManager = new RemoteDeviceBLEManager(_bleManager, Mvx.IocConstruct<XBLEMainThreadInvoker>(), connectedInstruments)
			{
				ForceWriteReliable = !(_handShakeInfo?.CanHandleWriteWithoutResponse == true)
			};

			this._provider = this._xbleManager.CreateIdentityProvider();

			await this._containerPeripheral.StartAsync(_xbleManager, new RemoteCommunicationJalvivikPeripheral(this._provider));

			logger.Trace("ShareInstruments - ended");
		}

		private void EndSharingOfInstruments()
		{
			((IDisposable)this._provider)?.Dispose();
			this._provider = null;

			this._xbleManager?.Dispose();
			this._xbleManager = null;
		}

		private void EndRemoteCommunicationIRemoteChannel()
		{
			this._containerPeripheral?.Dispose();
			this._containerPeripheral = null;
			this._dataChannel = null;
		}

		private async Task SuspendConnectionManager()
		{
			logger.Trace("SuspendConnectionManager - started");

			var connectionManager = Mvx.GetSingleton<IConnectionManager>();

			// Set user connected flag to false
			await connectionManager.DisableConnections();

			connectionManager.SuspendDiscovery();

			this._didSuspendConnectionManager = true;

			logger.Trace("SuspendConnectionManager - ended");
		}

		private async Task ResumeConnectionManager()
		{
			logger.Trace("ResumeConnectionManager - started");

			this._expectingFalseRebootDueToResumeConnectionManager = true;

			if (!this._didSuspendConnectionManager)
			{
				await SuspendConnectionManager();
			}

			this._didSuspendConnectionManager = false;

			var connectionManager = Singleton.Get<IConnectionManager>().Result;

			// Set user connected flag to true
			await connectionManager.ResumeConnections();

			connectionManager.ResumeConnectionManager();

			logger.Trace("ResumeConnectionManager - ended");
		}

		private void AttachToHearingSystem()
		{
			this.DeattachToHearingSystem();

			this._hearingModel.CurrentHearingSystem.HILeft.PropertyChanged += HILeft_PropertyChanged;
			this._hearingModel.CurrentHearingSystem.HIRight.PropertyChanged += HIRight_PropertyChanged;
		}

		private void DeattachToHearingSystem()
		{
			this._hearingModel.CurrentHearingSystem.HILeft.PropertyChanged -= HILeft_PropertyChanged;
			this._hearingModel.CurrentHearingSystem.HIRight.PropertyChanged -= HIRight_PropertyChanged;
		}

		private void HILeft_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsDeviceConnected")
			{
				this.ConnectedPropertyChangedAsync();
			}
		}

		private void HIRight_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsDeviceConnected")
			{
				this.ConnectedPropertyChangedAsync();
			}
		}

		private async void ConnectedPropertyChangedAsync()
		{
			this._leftHiDidDisconnect |= this._hearingModel.CurrentHearingSystem.HILeft.State != HearingInstrumentState.Connected;
			if (_leftHiDidDisconnect)
			{
				this._leftHiDidConnect |= this._hearingModel.CurrentHearingSystem.HILeft.State == HearingInstrumentState.Connected;
			}

			this._rightHiDidDisconnect |= this._hearingModel.CurrentHearingSystem.HIRight.State != HearingInstrumentState.Connected;
			if (_rightHiDidDisconnect)
			{
				this._rightHiDidConnect |= this._hearingModel.CurrentHearingSystem.HIRight.State == HearingInstrumentState.Connected;
			}

			// When a cycle of "Did Disconnect" / "Did Connect" notifications have been initiated (per paired device), reboot is assumed
			if (AllHearingInstrumentsFinishedRebooting())
			{
				ClearDidRebootFlags();

				if (_expectingFalseRebootDueToResumeConnectionManager)
				{
					logger.Trace("\"False\" reboot detected");
					this._expectingFalseRebootDueToResumeConnectionManager = false;
					if (this._shouldShowPleaseRebootAlertWhenConnected)
					{
						logger.Trace("Connected - Please reboot HI");
						this._shouldShowPleaseRebootAlertWhenConnected = false;
						this.ShowPleaseRebootAlert();
					}
				}
				else
				{
					await this.UserDidRebootHIAsync();
				}
			}
		}

		private void ClearDidRebootFlags()
		{
			this._leftHiDidDisconnect = false;
			this._leftHiDidConnect = false;
			this._rightHiDidDisconnect = false;
			this._rightHiDidConnect = false;
		}

		private bool AllHearingInstrumentsFinishedRebooting()
		{
			foreach (var hi in _hearingModel.LiveHearingSystem.GetPairedHearingInstruments())
			{
				if (hi.Side == HearingInstrumentSide.Left)
				{
					if (!this._leftHiDidDisconnect || !this._leftHiDidConnect)
					{
						return false;
					}
				}
				if (hi.Side == HearingInstrumentSide.Right)
				{
					if (!this._rightHiDidDisconnect || !this._rightHiDidConnect)
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool AllHearingInstrumentsAreConnected()
		{
			foreach (var hi in _hearingModel.LiveHearingSystem.GetPairedHearingInstruments())
			{
				if (hi.State != HearingInstrumentState.Connected)
				{
					return false;
				}
			}

			if (_hearingModel.LiveHearingSystem.AnyConnectedHearingInstruments())
			{
				return true;
			}

			return false;
		}

		private async Task UserDidRebootHIAsync()
		{
			logger.Trace("UserDidRebootHI");

			if (this._state == RemoteFittingFlowState.EndedSharingBleAwaitingUserToRebootHI)
			{
				this.ClosePleaseRebootAlert();

				var success = await ProceedToFittingStateAsync(RemoteFittingFlowState.ReadyToShareBle);

				if (_pendingTakeBackBLEConnectionCommandRq != null && success)
				{
					SendCommandRs(this._pendingTakeBackBLEConnectionCommandRq, CommandStatusCode.OK);
					_pendingTakeBackBLEConnectionCommandRq = null;
				}
			}
		}

		private void ShowPleaseRebootAlert()
		{
			logger.Trace("Cancelled ShowPleaseRebootAlert - reboot alert is already visible");
		}

		private void ClosePleaseRebootAlert()
		{
			if (rebootAlertIsVisible)
			{
				rebootAlertIsVisible = false;
				DialogViewModel.Close();
			}
		}

		private async void FinalizeFittingSession()
		{
			_isFinalizingFittingSession = true;

			this._shouldShowPleaseRebootAlertWhenConnected = false;

			this.ClosePleaseRebootAlert();

			this.EndRemoteCommunicationIRemoteChannel();

			this.EndSharingOfInstruments();

			// Unsubscribe to the RemoteFittingActionInfoManager events of RemoteFittingFlowStateMachine to enable GC.
			if (this._remoteFittingActionInfoManager != null)
			{
				this._remoteFittingActionInfoManager.SaveProgressChanged -= this.RemoteFittingActionInfoManager_SaveProgressChanged;
				this._remoteFittingActionInfoManager.SaveCompleted -= this.RemoteFittingActionInfoManager_SaveCompleted;
				this._remoteFittingActionInfoManager.Dispose();
				this._remoteFittingActionInfoManager = null;
			}

			if (_didSuspendConnectionManager)
			{
				await this.ResumeConnectionManager();
			}
		}

		private void TearDownMessageReceivers()
		{
			if (this.ChatMessageReceiver != null)
			{
				this.ChatMessageReceiver.OnMessageReceived -= this.ChatMessageReceiver_MessageReceivedAsync;
			}

			if (this.HandShakeInfoMessageReceiver != null)
			{
				this.HandShakeInfoMessageReceiver.OnMessageReceived -= this.HandShakeInfoMessageReceiver_MessageReceived;
			}

			if (this.RemoteFittingDataMessageReceiver != null)
			{
				this.RemoteFittingDataMessageReceiver.OnMessageReceived -= this.RemoteFittingDataMessageReceiver_MessageReceived;
			}

			if (this.CommandRqMessageReceiver != null)
			{
				this.CommandRqMessageReceiver.OnMessageReceived -= this.CommandRqMessageReceiver_MessageReceived;
			}

			if (this.CommandRsMessageReceiver != null)
			{
				this.CommandRsMessageReceiver.OnMessageReceived -= this.CommandRsMessageReceiver_MessageReceived;
			}

			if (this.ActionInfoMessageReceiver != null)
			{
				this.ActionInfoMessageReceiver.OnMessageReceived -= this.ActionInfoMessageReceiver_MessageReceived;
			}

			this.ChatMessageReceiver = null;
			this.HandShakeInfoMessageReceiver = null;
			this.RemoteFittingDataMessageReceiver = null;
			this.CommandRqMessageReceiver = null;
			this.CommandRsMessageReceiver = null;
			this.ActionInfoMessageReceiver = null;
			this.awaitingCommandRqList = null;
		}

		string GetRatFileVersion()
		{
			return typeof(RemoteCommunicationPeripheral).GetTypeInfo().Assembly.GetCustomAttributes<AssemblyFileVersionAttribute>().SingleOrDefault()?.Version;
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			if (_isDisposed)
				return;

			_isDisposed = true;

			if (disposing)
			{
				DeattachToHearingSystem();
				FinalizeFittingSession();
				FinalizeTransition(RemoteFittingFlowState.FinalizedFittingSession, true);
				TearDownMessageReceivers();
			}
		}

		~RemoteFittingFlowStateMachine()
		{
			this.Dispose(false);
		}

		private void OnRebootAlertCancelled()
		{
			rebootAlertIsVisible = false;
		}
	}
}

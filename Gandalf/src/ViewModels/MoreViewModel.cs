/*
 * Builds and keeps current the settings menu of the More tab: a root menu of item groups, four of
 * whose entries are on/off switches tied to demo mode, guiding tips, automatic activation of
 * favorites and the background connection setting. The constructor subscribes to the hearing
 * model, connection configuration, pairing provider, logging manager and nudging manager, and
 * InitMenu adds the static demo-mode event and builds the first menu. Each switch's change handler
 * writes through a property here to persistence, the hearing model or the connection
 * configuration, and those properties push values back into the switches. UpdateMenu rebuilds the
 * switches and groups from scratch, while RefreshMenu only reselects which of the existing groups
 * are shown. Dispose detaches the handlers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Gandalf.Classes;
using Gandalf.CloudEnvironment;
using Gandalf.Consent.ViewModels;
using Gandalf.Extensions;
using Gandalf.Managers;
using Gandalf.Managers.AIAssistantManager;
using Gandalf.Managers.LoggingManager;
using Gandalf.Nudging;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.EntryFlow;
using Gandalf.ViewModels.More;
using Gandalf.ViewModels.Terms;
using Model;
using Model.Configuration;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Persistence;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Resources;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;
using ViewModels = Gandalf.ViewModels;

#endregion

namespace Gandalf.ViewModels
{
	/// <summary>
	/// Implements IDisposable because the constructor attaches handlers to longer-lived services
	/// and InitMenu attaches one to a static event.
	/// </summary>
	public class MoreViewModel : MvxViewModel, IDisposable
	{
		#region Fields
		/// <summary>
		/// Backing field of Menu; RefreshMenu writes it directly and raises the change itself.
		/// </summary>
		private MenuViewModel _menu;
		/// <summary>
		/// The group fields are assigned by CreateRootMenu and reused by GetGroups, so RefreshMenu
		/// needs at least one earlier UpdateMenu.
		/// </summary>
		private MenuItemGroupViewModel groupApp;
		private MenuItemGroupViewModel groupWatch;
		private MenuItemGroupViewModel groupGeneral;
		private MenuItemGroupViewModel groupInternal;
		private MenuItemGroupViewModel groupNewHI;
		/// <summary>
		/// Null whenever file logging is off, which makes GetGroups leave the group out.
		/// </summary>
		private MenuItemGroupViewModel groupDiagnostics;
		private IPersistenceManager persistenceManager;
		private ILoggingManager loggingManager;
		private IHearingModel hearingModel;
		private IEntryFlowManager entryFlowManager;
		private NudgingManager _nudgingManager;
		private IPairingProvider pairingProvider;
		private IAIAssistantManager aiAssistant;
		private IConnectionManagerConfiguration connectionManagerConfiguration;
		private ITracker _tracker;
		/// <summary>
		/// Set false in the constructor; GetGroups adds the watch group only when this is true and
		/// the device runs iOS.
		/// </summary>
		public bool ShowWatchSettings = false;
		private ICommand PairNewHiCommand;
		private bool nudgingEnabled;
		private bool isDisposed;
		/// <summary>
		/// Backing field of TrackMFISwitch, used only to detect real changes.
		/// </summary>
		private bool trackMFISwitch;
		/// <summary>
		/// Cached demo-mode flag, seeded from the hearing model in the constructor and changed only
		/// through IsDemoMode.
		/// </summary>
		private bool isDemoMode;

		#endregion

		#region Properties

		/// <summary>
		/// The switch properties stay null until CreateRootMenu runs, so every setter that mirrors
		/// a value into a switch checks for null first.
		/// </summary>
		public MenuItemSwitchViewModel DemoModeSwitch { get; private set; }
		public MenuItemSwitchViewModel GuidingTipsSwitch { get; private set; }
		public MenuItemSwitchViewModel AutoActivateSwitch { get; private set; }
		public MenuItemSwitchViewModel DisconnectInBackgroundSwitch { get; private set; }
		public MenuViewModel Menu
		{
			get
			{
				return _menu;
			}
			private set
			{
				SetProperty(ref _menu, value, nameof(Menu));
			}
		}

		public HeaderViewModel Header { get; set; }

		/// <summary>
		/// Sends the optimize tracking event only when the value actually changes, so setting false
		/// twice in a row reports once.
		/// </summary>
		public bool TrackMFISwitch
		{
			get
			{
				return trackMFISwitch;
			}

			set
			{
				if (value != trackMFISwitch)
				{
					trackMFISwitch = value;
					_tracker.OptimizeMFIEvent().OptimizeMFIChanged(value);
				}
			}
		}
		#endregion

		/// <summary>
		/// Only nudgingManager is checked for null here; the other services are dereferenced at
		/// once or later without checks.
		/// </summary>
		public MoreViewModel(IPersistenceManager persistenceManager, IHearingModel hearingModel,
							 IEntryFlowManager entryFlowManager,
							 ILoggingManager loggingManager, NudgingManager nudgingManager, IPairingProvider pairingProvider,
							 IAIAssistantManager aiAssistant,ITracker tracker)
		{
			this.persistenceManager = persistenceManager;
			this.hearingModel = hearingModel;
			this.entryFlowManager = entryFlowManager;
			this.loggingManager = loggingManager;
			this.pairingProvider = pairingProvider;
			this.aiAssistant = aiAssistant;
			this._tracker = tracker;
			_nudgingManager = nudgingManager ?? throw new ArgumentNullException("nudgingManager");
			// The connection configuration is resolved from the MvvmCross container instead of
			// being injected.
			connectionManagerConfiguration = Mvx.GetSingleton<IConnectionManagerConfiguration>();
			connectionManagerConfiguration.PropertyChanged += ConnectionManagerPropertyChanged;
			hearingModel.PropertyChanged += HearingModelPropertyChanged;

			pairingProvider.OnPairingChanged += RefreshMenuHandler;

			this.isDemoMode = hearingModel.DemoMode;
			// Sets the tracking dimension for the starting demo state; later changes go through
			// the IsDemoMode setter.
			SetTrackingDimension(isDemoMode);

			ToggleDemoModeCommand = new MvxCommand(DoToggleDemoMode);

			Header = ViewModels.Common.Factories.HeaderViewModelFactory.CreateHeader(new StringsIds("TabBarMoreTitle"), ColorStyles.Light);
			// The header's own demo-mode indicator is hidden on this screen, since the menu has
			// its own demo-mode switch.
			Header.DemoModeViewModel.ForceHidden();

			ShowWatchSettings = false;

			PairNewHiCommand = new MvxCommand(PairNewHi);

			// A change of hearing system or of the log state rebuilds the whole menu, so that, for
			// example, the diagnostics group appears or disappears with file logging.
			hearingModel.CurrentHearingSystemChanged += UpdateMenuHandler;
			loggingManager.LogStateChanged += UpdateMenuHandler;
			_nudgingManager.NudgingStateChanged += NudgingStateChanged;
		}

		void NudgingStateChanged(object sender, EventArgs e)
		{
			NudgingEnabled = _nudgingManager.NudgingEnabled;
		}

		private void RefreshMenuHandler(object sender, object e)
		{
			RefreshMenu();
		}

		private void UpdateMenuHandler(object sender, object e)
		{
			UpdateMenu();
		}

		/// <summary>
		/// Must run before RefreshMenu or anything else that reads the group fields. Each call adds
		/// one more subscription to the static event, and Dispose removes only one.
		/// </summary>
		public void InitMenu()
		{
			DemoModeHelper.IsInDemoModeChanged += UpdateMenuHandler;
			UpdateMenu();
		}

		/// <summary>
		/// Assigning through Menu raises its change, because each call produces a new
		/// MenuViewModel.
		/// </summary>
		private void UpdateMenu()
		{
			Menu = CreateRootMenu();
		}

		/// <summary>
		/// Creates new switch objects on every call, replacing the public switch properties, so
		/// handlers attached to older switches remain on objects that are no longer shown.
		/// </summary>
		private MenuViewModel CreateRootMenu()
		{
			DemoModeSwitch = new MenuItemSwitchViewModel(null, false)
			{
				Text = new StringsIds("MoreApplicationDemoModelText"),
				SwitchViewModel = new SwitchViewModel()
				{
					Enabled = true,
					SelectedValue = IsDemoMode,
					UITestID = UITestIDs.AppDemoModeSwitch
				}
			};

			GuidingTipsSwitch = new MenuItemSwitchViewModel(null, false)
			{
				Text = new StringsIds("MoreApplicationEnableTipsText"),
				SwitchViewModel = new SwitchViewModel()
				{
					Enabled = NudgingSwitchEnabled,
					SelectedValue = NudgingEnabled,
					UITestID = UITestIDs.AppGuidingTipsSwitch
				}
			};
			AutoActivateSwitch = new MenuItemSwitchViewModel(null, false)
			{
				Text = new StringsIds("MoreApplicationAutoActiveFavoriteLocationsText"),
				SwitchViewModel = new SwitchViewModel()
				{
					Enabled = true,
					SelectedValue = FavoritesAutoUpdate,
					UITestID = UITestIDs.AppAutoActivateSwitch
				}
			};

			DisconnectInBackgroundSwitch = new MenuItemSwitchViewModel(null, false)
			{
				Text = new StringsIds("MoreApplicationMFiOptimizeLabel"),
				SwitchViewModel = new SwitchViewModel()
				{
					Enabled = true,
					SelectedValue = KeepConnection,
					UITestID = UITestIDs.AppDisconnectInBackgroundSwitch
				}
			};

			// Toggling demo mode updates state through IsDemoMode and then starts the startup
			// manager, which re-runs startup for the new mode.
			DemoModeSwitch.SwitchViewModel.PropertyChanged += (sender, e) =>
			{
				var switchViewModel = sender as SwitchViewModel;

				if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
				{
					IsDemoMode = switchViewModel.SelectedValue;
					Mvx.GetSingleton<IStartupManager>().Start();
				}
			};

			GuidingTipsSwitch.SwitchViewModel.PropertyChanged += (sender, e) =>
			{
				var switchViewModel = sender as SwitchViewModel;
				if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
				{
					// Acts only when the manager disagrees with the switch, so a value pushed into
					// the switch from NudgingEnabled does not write back; only the disable
					// direction is tracked.
					if (_nudgingManager.NudgingEnabled != switchViewModel.SelectedValue)
					{
						if (!switchViewModel.SelectedValue)
						{
							_tracker.GuidingTipsEvent().GuidingTips("Menu", "Disable");
						}
						_nudgingManager.NudgingEnabled = switchViewModel.SelectedValue;
					}
				}
			};
			AutoActivateSwitch.SwitchViewModel.PropertyChanged += (sender, e) =>
			{
				var switchViewModel = sender as SwitchViewModel;
				if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
				{
					FavoritesAutoUpdate = switchViewModel.SelectedValue;
				}
			};

			// Turning the switch off applies at once; turning it on waits for the user's answer in
			// a confirmation dialog.
			DisconnectInBackgroundSwitch.SwitchViewModel.PropertyChanged += (sender, e) =>
			{
				var switchViewModel = sender as SwitchViewModel;
				if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
				{
					if (!switchViewModel.SelectedValue)
					{
						KeepConnection = false;
						TrackMFISwitch = false;
					}
					else
					{
						// Cancel sets KeepConnection false, which moves the switch back to off;
						// that fires this handler again with false, so TrackMFISwitch is also set
						// false.
						var cancelButton = DialogViewModelInitArguments.CreateDefaultButton(
							new StringsIds("ResponseOptionsCancelCaption"),
							new MvxCommand(() =>
							{
								KeepConnection = false;
							}),
							true);

						// OK leaves the switch on and stores the setting; TrackMFISwitch reports
						// the change only if it was previously off.
						var okButton = DialogViewModelInitArguments.CreateBoldButton(
							new StringsIds("ResponseOptionsOKCaption"),
							new MvxCommand(() =>
							{
								KeepConnection = true;
								TrackMFISwitch = true;
							}),
							true);

						DialogViewModel.ShowDialog(new StringsIds("MoreApplicationMFiOptimizeNotificationTitle"),
												   new StringsIds("MoreApplicationMFiOptimizeNotificationBody"),
							new[] { cancelButton, okButton },
							float.NaN,
							DialogPlacement.NotSet,
							null,
							false,
							null,
				 			true, GNOrientation.Horizontal, UITestIDs.DialogBoxMFiOptimizeNotification, null, false);
					}
				}
			};

			groupApp = new MenuItemGroupViewModel
			{
				HeaderText = new StringsIds("MoreMenuTitleApp"),
				Items = new ObservableCollection<MenuSimpleItemViewModel>
				{
					DemoModeSwitch,
					GuidingTipsSwitch,
					AutoActivateSwitch
				}
			};

			// The background connection switch is offered only outside demo mode, on iOS, and when
			// the pair-new-instrument group is not shown.
			if (!DemoModeHelper.IsInDemoMode && !groupApp.Items.Contains(DisconnectInBackgroundSwitch)
				&& CrossDeviceInfo.Current.Platform == Platform.iOS && !ShouldShowPairNewInstruments)
			{
				//Only enable setting if not in demo mode && its an iOS device
				groupApp.Items.Add(DisconnectInBackgroundSwitch);
			}

			// The shortcuts entry is added only while the assistant manager reports itself
			// enabled.
			if (aiAssistant.IsEnabled)
			{
				groupApp.Items.Add(new MenuItemBadgeViewModel(typeof(ShortcutsViewModel))
				{
					Text = new StringsIds("MoreApplicationSiriText"),
					AccessoryType = MenuItemAccessoryType.NavigationArrow,
				});
			}

			groupWatch = new MenuItemGroupViewModel
			{
				HeaderText = new StringsIds("MoreMenuTitleWatch"),
				Items = new ObservableCollection<MenuSimpleItemViewModel>
				{
					new MenuItemBadgeViewModel(typeof(WatchSettingsViewModel))
					{
						Text = new StringsIds("MoreWatchText"),
						AccessoryType = MenuItemAccessoryType.NavigationArrow
					}
				}
			};

			groupGeneral = new MenuItemGroupViewModel
			{
				HeaderText = new StringsIds("MoreMenuTitleGeneral"),
				Items = new ObservableCollection<MenuSimpleItemViewModel>
				{
					new MenuItemBadgeViewModel(typeof(AboutViewModel))
					{
						Text = new StringsIds("MoreGeneralAboutText"),
						AccessoryType = MenuItemAccessoryType.NavigationArrow
					},
					new MenuItemBadgeViewModel(typeof(ConsentLegalViewModel))
					{
						Text = new StringsIds("MoreGeneralLegalInformationText"),
						AccessoryType = MenuItemAccessoryType.NavigationArrow
					},
					new MenuItemBadgeViewModel(typeof(SupportViewModel))
					{
						Text = new StringsIds("MoreGeneralSupportText"),
						AccessoryType = MenuItemAccessoryType.NavigationArrow
					}
				}
			};

			// Fixed English text is passed as a fallback alongside the test ID, rather than a
			// plain resource key.
			groupInternal = new MenuItemGroupViewModel
			{
				HeaderText = new StringsIds(UITestIDs.AppInternalSettings, "Internal App Settings"),
				Items = new ObservableCollection<MenuSimpleItemViewModel>
				{
					new MenuItemBadgeViewModel(typeof(CloudSettingsViewModel))
					{
						Text = new StringsIds(UITestIDs.AppInternalConfigure, "Configure")
					},
				}
			};

			groupNewHI = new MenuItemGroupViewModel
			{
				HeaderText = new StringsIds("ConnectingNewHiParentTitle"),
				Items = new ObservableCollection<MenuSimpleItemViewModel>
				{
					new CommandMenuItemViewModel(typeof(EntryFlowViewModel), PairNewHiCommand)
					{
						Text = new StringsIds("ConnectingNewHiButtonLabel"),
						ImageSource = "menu_hearing_aid_s",
					}
				}
			};

			// The diagnostics group exists only while logging to file is on; LogStateChanged
			// triggers a rebuild, so this follows the current state.
			if (loggingManager.LogToFile)
			{
				groupDiagnostics = new MenuItemGroupViewModel
				{
					HeaderText = new StringsIds(UITestIDs.CloudSettingsInternal, "Diagnostics"),
					Items = new ObservableCollection<MenuSimpleItemViewModel>
				{
					new CommandMenuItemViewModel(typeof(EntryFlowViewModel),new MvxCommand(() =>
					{
						// Any exception from sharing the logs is shown to the user in an error
						// dialog with its message instead of propagating out of the command.
						try
						{
							loggingManager.ShareLogs();
						}
						catch (Exception ex)
						{
							// Raise error dialog
							DialogViewModel.ShowDialog(
								new StringsIds(UITestIDs.CloudSettingsInternal, "Error"),
								new StringsIds(UITestIDs.CloudSettingsInternal, $"There was a problem sharing the diagnostics logs: {ex.Message}"));
						}
					  }))
					{
						Text = new StringsIds(UITestIDs.CloudSettingsInternal, "Share App Diagnostics")
					},
				}
				};
			}
			else
			{
				groupDiagnostics = null;
			}

			// Visibility of groups is decided in GetGroups, not here, so RefreshMenu can reuse the
			// groups built above.
			return GetGroups();
		}

		/// <summary>
		/// Recomputes which groups are shown without recreating the switches, for example after a
		/// pairing change. Writing the field bypasses the Menu setter, hence the explicit change
		/// notification.
		/// </summary>
		public void RefreshMenu()
		{
			_menu = GetGroups();
			RaisePropertyChanged(nameof(Menu));
		}
		/// <summary>
		/// Gets based on demo mode AND locked-in instrument usage AND appropriate connect hearing aid configuration
		/// </summary>
		private bool ShouldShowPairNewInstruments
		{
			get
			{
				// In demo mode this is always false. Otherwise it is true for a locked-in
				// instrument, or when no hearing instrument is paired at OS level and scan
				// discovery is configured.
				if (!DemoModeHelper.IsInDemoMode)
				{
					var usesLockedInInstrument = persistenceManager.UsesLockedInInstrument();
					if (usesLockedInInstrument)
					{
						return true;
					}

					if (!Mvx.GetSingleton<IConnectionManager>().AnyHearingInstrumentsPairedAtOSLevel()
					   && connectionManagerConfiguration.UseScanForDiscovery)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Order of the result: new-instrument group first when shown, then app, watch (iOS with
		/// ShowWatchSettings), general, internal, diagnostics. Example: outside demo mode with a
		/// locked-in instrument, on Android, with matching cloud URL and no file logging, the
		/// groups are new-instrument, app and general.
		/// </summary>
		private MenuViewModel GetGroups()
		{
			var groups = new ObservableCollection<MenuItemGroupViewModel> { groupApp };

			if (ShouldShowPairNewInstruments)
			{
				groups.Insert(0, groupNewHI);
			}

			if (CrossDeviceInfo.Current.Platform == Platform.iOS && ShowWatchSettings) groups.Add(groupWatch);
			groups.Add(groupGeneral);

			// The internal settings group appears only when the demo-mode cloud URL differs from
			// the URL configured for the current environment, and never in demo mode.
			var activeEnvironmentConfiguration = CloudConstants.GetCloudEnvironmentData(Settings.Environment);
			if (DemoModeHelper.CloudURL != activeEnvironmentConfiguration.CloudUrl && !DemoModeHelper.IsInDemoMode)
				groups.Add(groupInternal);
			if (groupDiagnostics != null)
				groups.Add(groupDiagnostics);

			return new MenuViewModel(_tracker) { Groups = groups };
		}

		private void HearingModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps the cached flag and switch in step when demo mode is changed on the hearing
			// model elsewhere; the guiding-tips switch is re-enabled or disabled because
			// NudgingSwitchEnabled depends on demo mode.
			if (e.PropertyName == nameof(IHearingModel.DemoMode))
			{
				IsDemoMode = hearingModel.DemoMode;
				if (GuidingTipsSwitch != null)
				{
					GuidingTipsSwitch.SwitchViewModel.Enabled = NudgingSwitchEnabled;
				}
			}
		}

		/// <summary>
		/// Reassigning KeepConnection from the configuration writes the same value back and brings
		/// the switch in line with it.
		/// </summary>
		private void ConnectionManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IConnectionManagerConfiguration.DisconnectWhenGoingToBackground))
			{
				KeepConnection = connectionManagerConfiguration.DisconnectWhenGoingToBackground;
			}
		}

		public IMvxCommand ToggleDemoModeCommand { get; set; }

		/// <summary>
		/// The hearing model is flipped first; IsDemoMode then sees the new value, so its change
		/// handling runs and the entry flow check follows.
		/// </summary>
		private void DoToggleDemoMode()
		{
			hearingModel.DemoMode = !hearingModel.DemoMode;
			IsDemoMode = hearingModel.DemoMode;

			LaunchEntryFlow();
		}

		void LaunchEntryFlow()
		{
			// The entry flow restarts only when leaving demo mode with a live hearing system whose
			// configuration is None; entering demo mode never restarts it.
			if (!IsDemoMode && (hearingModel.LiveHearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.None))
			{
				entryFlowManager.RestartEntryFlowCommand.Execute(false);
			}
		}

		#region DemoMode
		/// <summary>
		/// Is demo mode activated
		/// </summary>
		public bool IsDemoMode
		{
			get
			{
				return isDemoMode;
			}
			set
			{
				// Setting the switch first may re-enter this setter through the switch's handler;
				// the inequality test below keeps the state change from being applied twice.
				if (DemoModeSwitch != null)
				{
					DemoModeSwitch.SwitchViewModel.SelectedValue = value;
				}

				if (isDemoMode != value)
				{
					// The tracking dimension is updated before the flag, then the hearing model is
					// written so both sources agree.
					SetTrackingDimension(value);
					isDemoMode = value;
					hearingModel.DemoMode = isDemoMode;
					RaisePropertyChanged(nameof(IsDemoMode));
					// Unless nudging is allowed in demo mode, the nudging level is saved on
					// entering demo mode and restored on leaving it.
					if (!persistenceManager.GetUserSettingAsBool("settings.nudging.in.demo.mode"))
					{
						if (value)
						{
							// Entering demo mode: the current level is stored under the demo-mode
							// key and nudging is switched off.
							var status = (NudgingLevel)persistenceManager.GetUserSettingAsInt("settings.nudging.level");
							persistenceManager.SetUserSetting("settings.nudging.status.on.demo.mode", (int)status);
							_nudgingManager.NudgingEnabled = false;
						}
						else
						{
							// Leaving demo mode: the stored level is restored; value is false
							// here, so nudging turns on exactly when the restored level is not
							// NoNudgingLevel.
							var status = (NudgingLevel)persistenceManager.GetUserSettingAsInt("settings.nudging.status.on.demo.mode");
							persistenceManager.SetUserSetting("settings.nudging.level", (int)status);
							_nudgingManager.NudgingEnabled = status != NudgingLevel.NoNudgingLevel && !value;
						}
					}
					RaisePropertyChanged(() => IsDemoMode);
					RaisePropertyChanged(() => NudgingSwitchEnabled);
				}
			}
		}

		/// <summary>
		/// Is nudging switch enabled
		/// </summary>
		public bool NudgingSwitchEnabled
		{
			// Example: in demo mode with the nudging-in-demo setting false, the switch is
			// disabled; outside demo mode it is always enabled.
			get
			{
				// nudging switch is enable when not in demo mode or in demo mode with the setting "setting to enable nudging in demo mode" is set
				return !IsDemoMode || persistenceManager.GetUserSettingAsBool("settings.nudging.in.demo.mode");
			}
			set
			{
				// Persists the setting; disabling it while in demo mode also turns nudging off.
				// The menu is rebuilt so the guiding-tips switch picks up the new enabled state.
				persistenceManager.SetUserSetting("settings.nudging.in.demo.mode", value);
				if (!value && IsDemoMode)
				{
					_nudgingManager.NudgingEnabled = value;
				}

				UpdateMenu();
			}
		}

		/// <summary>
		/// Represents the NudgeON OFF text
		/// </summary>
		public LabelViewModel NudgeLabelViewModel
		{
			// Returns a new label object on every read.
			get
			{
				return new LabelViewModel
				{
					Text = new StringsIds("MoreApplicationEnableTipsText"),
					FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered,
				};
			}
		}

		/// <summary>
		/// Gets whether auto program is enabled or disabled.
		/// </summary>
		public bool? AutoProgramStatus => persistenceManager.GetFavoritesAutoUpdate(hearingModel.DemoMode);

		public bool FavoritesAutoUpdate
		{
			// Reads the stored value for the current demo state and unwraps it, so a stored null
			// would throw InvalidOperationException.
			get => persistenceManager.GetFavoritesAutoUpdate(hearingModel.DemoMode).Value;
			set
			{
				// The switch is updated before storing, which may re-enter this setter through the
				// switch's handler with the same value.
				if (AutoActivateSwitch != null)
				{
					AutoActivateSwitch.SwitchViewModel.SelectedValue = value;
				}

				// The value is stored per demo state, so demo and normal mode keep separate
				// settings.
				persistenceManager.SetFavoritesAutoUpdate(value, hearingModel.DemoMode);

				RaisePropertyChanged(() => FavoritesAutoUpdate);
			}
		}

		public bool KeepConnection
		{
			// Reads and writes DisconnectWhenGoingToBackground on the connection configuration
			// directly; no separate field exists.
			get
			{
				return connectionManagerConfiguration.DisconnectWhenGoingToBackground;
			}

			set
			{
				// Only a differing value is written into the switch, which limits re-entry through
				// the switch's change handler.
				if (DisconnectInBackgroundSwitch != null && DisconnectInBackgroundSwitch.SwitchViewModel.SelectedValue != value)
				{
					DisconnectInBackgroundSwitch.SwitchViewModel.SelectedValue = value;
				}

				connectionManagerConfiguration.DisconnectWhenGoingToBackground = value;
				RaisePropertyChanged(() => KeepConnection);
			}
		}

		public bool NudgingEnabled
		{
			get
			{
				// The getter reads the persisted status, while the private setter only updates the
				// backing field and the switch, so the two can differ until the persisted value
				// changes.
				return persistenceManager.GetUserSettingAsBool("settings.nudging.status");
			}
			private set
			{
				SetProperty(ref nudgingEnabled, value, nameof(NudgingEnabled));

				if (GuidingTipsSwitch != null)
				{
					GuidingTipsSwitch.SwitchViewModel.SelectedValue = nudgingEnabled;
				}
			}
		}

		public event EventHandler PairNewHI;

		/// <summary>
		/// Shows a confirmation dialog; the No button does nothing. Pair raises PairNewHI first,
		/// then marks the restart as requested by the user and starts the startup manager.
		/// </summary>
		private void PairNewHi()
		{
			var nextCommand = new MvxCommand(() =>
			{
				PairNewHI?.Invoke(this, EventArgs.Empty);
				this.entryFlowManager.UserRequestedRestart = true;
				Mvx.GetSingleton<IStartupManager>().Start();
			});

			var buttonViewModels = new List<DialogButtonViewModel>
			{
				DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonNo"),
					new MvxCommand(() => { }),
					true),

				DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConnectingNewHiNotificationPairButtonLabel"), nextCommand,
				true)
			};

			DialogViewModel.ShowDialog(
				new StringsIds("ConnectingNewHiNotificationHeader"),
				new StringsIds("ConnectingNewHiNotificationBody"),
				buttonViewModels, UITestIDs.DialogBoxHiPairNew);
		}

		#endregion DemoMode

		#region Helper
		/// <summary>
		/// Sets the personal custom tracking dimension to the demo or non-demo value.
		/// </summary>
		private void SetTrackingDimension(bool val)
		{
			_tracker.CustomDimensionEvent().SetCustomDimension(val ? CustomDimension.IsInDemoMode : CustomDimension.NotDemoMode, UserDimension.Personal);
		}

		#endregion
		/// <summary>
		/// Finalization is suppressed before cleanup, so the finalizer never runs after an explicit
		/// dispose.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}
        protected void Dispose(bool disposing)
        {
            // Repeated calls return at once once the flag is set.
            if (isDisposed)
            {
                return;
            }

            // The finalizer path passes false and only sets the flag, since other objects may
            // already be finalized then.
            if (disposing)
            {
                // Detaches, one for one, the handlers attached in the constructor, plus the static
                // demo-mode handler added by InitMenu.
                connectionManagerConfiguration.PropertyChanged -= ConnectionManagerPropertyChanged;
                hearingModel.PropertyChanged -= HearingModelPropertyChanged;

                pairingProvider.OnPairingChanged -= RefreshMenuHandler;

                hearingModel.CurrentHearingSystemChanged -= UpdateMenuHandler;
                loggingManager.LogStateChanged -= UpdateMenuHandler;
                _nudgingManager.NudgingStateChanged -= NudgingStateChanged;
                DemoModeHelper.IsInDemoModeChanged -= UpdateMenuHandler;

                // The switches are null until CreateRootMenu has run, hence the checks before each
                // one.
                if (DemoModeSwitch != null)
                DemoModeSwitch.SwitchViewModel.PropertyChanged -= (sender, e) =>
                {
                    var switchViewModel = sender as SwitchViewModel;

                    if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
                    {
                        IsDemoMode = switchViewModel.SelectedValue;
                        Mvx.GetSingleton<IStartupManager>().Start();
                    }
                };

                if (GuidingTipsSwitch != null)
                GuidingTipsSwitch.SwitchViewModel.PropertyChanged -= (sender, e) =>
                {
                    var switchViewModel = sender as SwitchViewModel;
                    if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
                    {

                        if (_nudgingManager.NudgingEnabled != switchViewModel.SelectedValue)
                        {
                            if (!switchViewModel.SelectedValue)
                            {
                                _tracker.GuidingTipsEvent().GuidingTips("Menu", "Disable");
                            }
                            _nudgingManager.NudgingEnabled = switchViewModel.SelectedValue;
                        }
                    }
                };
                if (AutoActivateSwitch != null)
                AutoActivateSwitch.SwitchViewModel.PropertyChanged -= (sender, e) =>
                {
                    var switchViewModel = sender as SwitchViewModel;
                    if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
                    {
                        FavoritesAutoUpdate = switchViewModel.SelectedValue;
                    }
                };

                if (DisconnectInBackgroundSwitch != null)
                DisconnectInBackgroundSwitch.SwitchViewModel.PropertyChanged -= (sender, e) =>
                {
                    var switchViewModel = sender as SwitchViewModel;
                    if (e.PropertyName == nameof(switchViewModel.SelectedValue) && switchViewModel != null)
                    {
                        if (!switchViewModel.SelectedValue)
                        {
                            KeepConnection = false;
                            TrackMFISwitch = false;
                        }
                        else
                        {
                            var cancelButton = DialogViewModelInitArguments.CreateDefaultButton(
                                new StringsIds("ResponseOptionsCancelCaption"),
                                new MvxCommand(() =>
                                {
                                    KeepConnection = false;
                                }),
                                true);

                            var okButton = DialogViewModelInitArguments.CreateBoldButton(
                                new StringsIds("ResponseOptionsOKCaption"),
                                new MvxCommand(() =>
                                {
                                    KeepConnection = true;
                                    TrackMFISwitch = true;
                                }),
                                true);

                            DialogViewModel.ShowDialog(new StringsIds("MoreApplicationMFiOptimizeNotificationTitle"),
                                                       new StringsIds("MoreApplicationMFiOptimizeNotificationBody"),
                                new[] { cancelButton, okButton },
                                float.NaN,
                                DialogPlacement.NotSet,
                                null,
                                false,
                                null,
                                 true, GNOrientation.Horizontal, UITestIDs.DialogBoxMFiOptimizeNotification, null, false);
                        }
                    }
                };

            }
            isDisposed = true;
        }
		/// <summary>
		/// Runs only when Dispose was never called.
		/// </summary>
		~MoreViewModel()
		{
			Dispose(false);
		}
	}
}

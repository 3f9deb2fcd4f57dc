/*
 * Loads remote firmware update packages for the registered left and right hearing instruments and
 * turns them into page elements for the launch screen. CreateItems runs CreateItemsAsync, which
 * fills dataDictionary from demo packages, simulated packages or the cloud, falling back to a
 * cached flow when offline. If any packages were found, it builds an RfuFlow once, with release
 * notes per instrument, and caches it; each package header then gets an install button. With no
 * packages, it shows up-to-date headers instead. After the items are shown, OnItemsCreatedAsync
 * sets or clears the update badge. An install button runs StartRfuFlow, which checks version
 * blockers and then opens the next page with the flow's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Gandalf.ROS.RFU.States;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Common.Logging;
using Resources;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Classes;
using Cloud;
using Cloud.Extensions;
using RFUStatus = CyveZo.XPlatform.CloudCommonData.RFUStatus;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.CommonDataFormatAPI;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;


namespace Gandalf.ROS.RFU
{
	public class RfuLaunchViewModel : AbstractRfuPageViewModel
	{
		static readonly ILogger logger = LogProvider.LogManager.GetLogger<RfuLaunchViewModel>(); 
		static readonly Regex FirmwareRegEx = new Regex(@"\d*");

		/// <summary>
		/// Every demo and simulated package carries this id.
		/// </summary>
		const string RfuDemoId = "c2d63d3e-83cc-4f3e-ab1d-692f9324c72c";
		/// <summary>
		/// Removed from the footer and cleared when there is nothing to update.
		/// </summary>
		ToolbarButtonViewModel startButton;

		/// <summary>
		/// Built once by CreateItemsAsync when packages exist, restored from the cache on a network
		/// failure, and set to null by ClearFlows after a successful cloud load; its Id is passed
		/// to the next page.
		/// </summary>
		RfuFlow flow = null;
		const bool SimulateTwoPackages = false;
		public IMvxCommand ShowRFUPackageValidationCommand { get; }

		/// <summary>
		/// Keyed by HIIDAsString, so it holds at most one package per instrument; CreateFlow gives
		/// the flow this same dictionary, and the offline fallback replaces it with the cached
		/// flow's dictionary.
		/// </summary>
		Dictionary <string, RemoteFirmwareUpdateInfo> dataDictionary = new Dictionary<string, RemoteFirmwareUpdateInfo>();

		public RfuLaunchViewModel()
			: base()
		{
			Footer.ButtonList.Add(CreateCancelButton());
			// Shows a loading placeholder until CreateItems returns the real elements.
			global::Common.ObservableCollectionExtensions.Reload(Elements, new[] { new LoadingViewModel() {Message = new StringsIds("RemoteOptimizationRFXDetailsLoadingMessage")} });
            ShowRFUPackageValidationCommand = new MvxCommand(CheckRFUDownload);
        }

        void CheckRFUDownload()
        {
            ShowViewModel<CheckRFUDownloadViewModel>();
        }

        protected override string LeaveView()
		{
            return "RfuLaunchScreen";
		}

		/// <summary>
		/// The badge is set to 1 only when packages exist and a flow was built; demo mode uses its
		/// own key so demo counts never touch the real one.
		/// </summary>
		protected override void OnItemsCreatedAsync()
		{
			if (dataDictionary.Count > 0 && flow != null) //There is RFU to notify the user
			{
				var badgeManager = Mvx.GetSingleton<IBadgeManager>();

				var key = DemoModeHelper.IsInDemoMode ? "RfuPushDemoCountKey" : "RfuPushCountKey";
				badgeManager.SetCount(1, key);
				badgeManager.Save();
			}
			else
			{
				ResetRfuNotificationsCount();
			
				if (startButton != null)
				{
					Footer.ButtonList.Remove(startButton);
					startButton = null;
				}
			}
		}

		/// <summary>
		/// Also called when the user starts an installation, so the badge drops once the update is
		/// acted on.
		/// </summary>
		static void ResetRfuNotificationsCount()
		{
			var badgeManager = Mvx.GetSingleton<IBadgeManager>();
			badgeManager.SetCount(0, DemoModeHelper.IsInDemoMode ? "RfuPushDemoCountKey" : "RfuPushCountKey");
			badgeManager.Save();
		}

		/// <summary>
		/// One source serves the whole life of the page; once cancelled, its token stays cancelled,
		/// so any later load throws at its first cancellation check.
		/// </summary>
		readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Cancelled when the flow is cancelled, so a running load stops.
		/// </summary>
		CancellationToken CancelToken => cancelTokenSource.Token;

		protected override void CancelFlow()
		{
			// Cancelled before the base call so a load that is still running sees the cancellation
			// at its next check.
			cancelTokenSource.Cancel();
			base.CancelFlow();
		}

		/// <summary>
		/// Every failure except cancellation ends in an error dialog and an empty element list; the
		/// dialog's retry or close decides what follows.
		/// </summary>
		protected override async System.Threading.Tasks.Task<PageElementViewModel[]> CreateItems()
		{
			try
			{
				return await CreateItemsAsync(CancelToken);
			}
			catch (RFUCertificateException e)
			{
				// The package failed the app's own certificate and signature check: nothing to retry.
				logger.Error(e, "RFU package refused");
				ShowErrorDialog(new StringsIds("RFUInstallationFailedTitle"), new StringsIds("RFUInstallationFailedText"), UITestIDs.DialogBoxRFUInstallationError, allowRetry: false);
			}
			catch (Exception e) when (!(e is OperationCanceledException))
			{
				logger.Error(e, "Loading the firmware updates failed");
				ShowErrorDialog(new StringsIds("CloudManagerExceptionTitleGetListItems"), new StringsIds("ROSExceptionAlertMessageRetrieveData"), UITestIDs.DialogBoxNetworkIssue);
			}

			return new PageElementViewModel[0];
		}

		async System.Threading.Tasks.Task<PageElementViewModel[]> CreateItemsAsync(CancellationToken cancelToken)
		{
            // Demo data is rebuilt from scratch on each load, after a one-second delay.
            if (IsInDemoMode)
            {
                await Task.Delay(1000);
                // Must come first because BuildDemoDataDictionary uses Add, which throws on a key
                // left over from an earlier load.
                dataDictionary.Clear();
                BuildDemoDataDictionary();
            }
            else
            {
                await BuildDataDictionary();
                // Checked right after the network work, so a page cancelled during the calls
                // builds no flow.
                cancelToken.ThrowIfCancellationRequested();
			}

			// No packages: the up-to-date view is shown and no flow is created.
			if (dataDictionary.Count < 1)
				return CreateNoUpdatesFoundItems();

			// Reused across reloads; after the offline fallback this is the cached flow, so its
			// stored release notes are kept.
			if (flow == null)
			{
				flow = await CreateFlow();
			}

			cancelToken.ThrowIfCancellationRequested ();
			return CreateRfuItems (dataDictionary);
		}

		/// <summary>
		/// Both buttons write to the captured cancel flag, and the completion handler reads it.
		/// Without retry, the only button is Close, which sets the flag and so closes the page.
		/// With retry, the retry button is shown in bold, shows the loading placeholder again and
		/// reloads the data.
		/// </summary>
		void ShowErrorDialog(StringsIds title, StringsIds message, string uitestid, bool allowRetry = true)
		{
			// No dialog is shown for a page that is no longer visible.
			if (!IsOnScreen)
				return;

			bool cancel = false;
			MvxCommand cancelCmd = new MvxCommand (() => { cancel = true;  });
			MvxCommand retryCmd = new MvxCommand (() => { cancel = false; });

			var buttons = new List<DialogButtonViewModel> ();
			buttons.Add (DialogViewModelInitArguments.CreateDefaultButton(allowRetry ? new StringsIds("CompatibilityButtonCancel") : new StringsIds("ToolbarItemClose"), cancelCmd));
			if (allowRetry)
			{
				buttons.Add (DialogViewModelInitArguments.CreateDefaultButton (new StringsIds ("RemoteOptimizationRFXInstallationRetryButtonText"), retryCmd));
				var lFontStyle = SharedThemeManager.LightTheme.FontStyles.Button2;
				lFontStyle.Weight = "Bold";
				buttons[buttons.Count - 1].Label.FontStyle = lFontStyle;
			}

			DialogViewModel.ShowDialog (title, message, buttons, completionHandler: async (DialogViewModel dlg) => {
				if (cancel)
					Close(this);
				else
				{
					global::Common.ObservableCollectionExtensions.Reload(Elements, new[] { new LoadingViewModel() {Message = new StringsIds("RemoteOptimizationRFXDetailsLoadingMessage")} });
					await LoadDataAsync();
				}
			}, uitestid: uitestid);
		}

		/// <summary>
		/// Depends on the flow that CreateItemsAsync built before the install buttons existed; the
		/// Launcher link lets the flow reach this page.
		/// </summary>
		void StartRfuFlow(string rfuFirmware, string hiFirmware)
		{
			// A blocked version shows the error dialog, and the badge and the navigation are left
			// as they were.
			if (AnyRFUVersionBlockers(rfuFirmware, hiFirmware))
			{
				ShowRFUInstallationErrorDialog();
				return;
			}

			flow.Launcher = this;
			ResetRfuNotificationsCount();
			ShowViewModel<RfuPleaseStayViewModel>(new PageViewModelInitArguments() { FlowId = flow.Id });
		}

		/// <summary>
		/// Release notes are fetched one package at a time, in dictionary order; GetReleaseNotes
		/// turns its failures into placeholder notes, so every key gets an entry. The flow is saved
		/// to the cache so the offline fallback in BuildDataDictionary can find it.
		/// </summary>
		async System.Threading.Tasks.Task<RfuFlow> CreateFlow()
		{
			var flow = StateDataManager.StartNew(Guid.NewGuid ());
			flow.DataDictionary = dataDictionary;

			var releaseNotesDictionary = new Dictionary <string, RFUReleaseNotesDataModel> ();

			foreach (KeyValuePair<string, RemoteFirmwareUpdateInfo> kv in dataDictionary) {

				var releaseNotes = await GetReleaseNotes (kv.Value);
				releaseNotesDictionary [kv.Key] = releaseNotes;
			}

			flow.ReleaseNotesDictionary = releaseNotesDictionary;
			ROSCacheHelper.RfuCache.Items.Add(flow);

			ROSCacheHelper.RfuCache.Save();

			return flow;
		}

		/// <summary>
		/// Shows one header per distinct firmware version. Example: if both sides run the same
		/// version, one header is shown with no side labels; if they differ, two headers are shown,
		/// each under a Left or Right label. With two instruments, comparing only against the
		/// previous version is enough.
		/// </summary>
		PageElementViewModel[] CreateNoUpdatesFoundItems()
		{
			var items = new List<PageElementViewModel>();
			var hiPair = GetHIsForRFU();
			string lastKnownVersion = string.Empty;
			bool showSideText = hiPair.Item1 != null && hiPair.Item2 != null && (hiPair.Item1?.FirmwareVersion != hiPair.Item2?.FirmwareVersion);
			
			foreach (var hi in new[] { hiPair.Item1, hiPair.Item2 })
			{
                if (hi != null && hi.FirmwareVersion != lastKnownVersion)
                {
					if (showSideText)
					{
						AddSideTextElements(hi.EarSide, items);
					}
					
					var productInfo = new Model.ProductInformation(hi.DeviceName);
					var firmwareHeader = new RfuDetailsHeaderViewModel(new StringsIds("RFUcurrentFirmwareUpToDateTitle"), new StringsIds("RFUcurrentFirmwareVersionTitle").Format(Model.HearingInstrumentInfo.GetFormattedPlatformReleaseVersion(productInfo.Platform, hi.FirmwareVersion)), "menu_firmupdate_s");
					firmwareHeader.InstallButton = null;
					firmwareHeader.Icon.NormalColor = GNColor.Empty;
					firmwareHeader.Icon.IconName = "menu_firmupdate_check_s";
					items.Add(firmwareHeader);
					
					items.Add(new DividerPageElementViewModel()
					{
						BackgroundColor = SharedThemeManager.LightTheme.Background,
						Height = 14,
						IndentationLevel = -1
					});
					
					lastKnownVersion = hi.FirmwareVersion;
				}
			}

			return items.ToArray();
		}

		/// <summary>
		/// Groups consecutive packages that share a MarketingInfoId under one header, using the
		/// first package's versions. Example: notes with ids 7 and 7 give one header with a 35-high
		/// divider; ids 7 and 9 give two headers with side labels. Each key in dic must have
		/// release notes in the flow, which CreateFlow provides for its dictionary.
		/// </summary>
		PageElementViewModel[] CreateRfuItems(Dictionary<string, RemoteFirmwareUpdateInfo> dic)
		{
			var items = new List<PageElementViewModel>();
			// Starts below any real id, so the first package always opens a group.
			var lastk = Int32.MinValue;

			var firmwareNotesDictionary = flow != null ? flow.ReleaseNotesDictionary : new Dictionary<string, RFUReleaseNotesDataModel>();
			int distinctNotesCount = firmwareNotesDictionary.Values.Select(x => x.MarketingInfoId).Distinct().Count();

			foreach (KeyValuePair<string, RemoteFirmwareUpdateInfo> kv in dic)
			{
				//get corresponding marketing info Id to find out if it is same as previous item
				var currenRFUReleaseNote = firmwareNotesDictionary [kv.Key];
				if (currenRFUReleaseNote.MarketingInfoId != lastk)
				{
					lastk = currenRFUReleaseNote.MarketingInfoId;

					if (distinctNotesCount > 1)
					{
						AddSideTextElements(kv.Value.HearingInstrument.EarSide, items);
					}
					else
					{
						items.Add(new DividerPageElementViewModel()
						{
							BackgroundColor = SharedThemeManager.LightTheme.Background,
							Height = 35,
							IndentationLevel = -1
						});
					}
					var productInfo = new Model.ProductInformation(kv.Value.HearingInstrument.DeviceName);
					var firmwareVersion = kv.Value.FirmwareVersion;
					var hiVersion = kv.Value.HearingInstrument.FirmwareVersion;
					// These public properties are overwritten for each group and end up holding
					// the last group's versions.
					NewHiFirmwareVersion = Model.HearingInstrumentInfo.GetFormattedPlatformReleaseVersion(productInfo.Platform, firmwareVersion);
					CurrentHiFirmwareVersion = Model.HearingInstrumentInfo.GetFormattedPlatformReleaseVersion(productInfo.Platform, hiVersion);
					var firmwareHeader = new RfuDetailsHeaderViewModel(new StringsIds("RFUNewFirmwareUpdateVersionTitle").Format(NewHiFirmwareVersion), new StringsIds("RFUcurrentFirmwareVersionTitle").Format(CurrentHiFirmwareVersion), "menu_firmupdate_s");
					// firmwareVersion and hiVersion are declared inside the loop, so each button
					// keeps the versions of its own group.
					firmwareHeader.InstallButton.Click = new MvxCommand(() => StartRfuFlow(firmwareVersion, hiVersion));
					items.Add(firmwareHeader);
                   
					var marketingInfoViewModel = MessagePageElementViewModel.CreateDefaultWithText(new StringsIds(UITestIDs.MarketingInfo, currenRFUReleaseNote.MarketingInfo));
					var indentation = 40;
					// Indents 40 on both sides and pulls the first line back by 20.
					marketingInfoViewModel.Message.FontStyle = RosStylingHelper.CreateIndentedStyle(marketingInfoViewModel.Message.FontStyle, indentation, indentation, -indentation/2);

					var releaseNotesElements =  new PageElementViewModel[]
					{
						marketingInfoViewModel,
						new ReceivedPageElementViewModel(
							null,
							new StringsIds(UITestIDs.FormattedDateShort, RosStylingHelper.CreateFormattedDateString(DateTime.Now)),
							SharedThemeManager.LightTheme.Background)
					};

					items.Add(new ExpandableInfoViewModel()
					{
						DetailsElements = releaseNotesElements,
					});

					items.Add(new DividerPageElementViewModel()
					{
						BackgroundColor = SharedThemeManager.LightTheme.Background,
						Height = 14,
						IndentationLevel = -1
					});
				}
			}

			return items.ToArray();
		}

		/// <summary>
		/// The right side gets its own demo text; every other side gets the default one.
		/// </summary>
		RFUReleaseNotesDataModel GetDemoReleaseNotes(Earside side)
		{
			return new RFUReleaseNotesDataModel { MarketingInfo = side == Earside.Right ? Resources.Strings.RFUDemoInfoAboutUpdateRight : Resources.Strings.RFUDemoInfoAboutUpdate };
		}

		/// <summary>
		/// Builds one demo package for each of the current hearing system's left and right
		/// instruments.
		/// </summary>
		List<RemoteFirmwareUpdateInfo> CreateDemoPackages()
		{
			var cim = Mvx.GetSingleton<Model.IHearingModel>();

			var leftInfo = cim.CurrentHearingSystem.HILeft.ToInfo();
			var rightInfo = cim.CurrentHearingSystem.HIRight.ToInfo();

			var left = leftInfo.ToHIDataModel ();
			var right = rightInfo.ToHIDataModel ();

			return new List <RemoteFirmwareUpdateInfo> () {
				CreateDemoFirmwareUpdateModel(left),
				CreateDemoFirmwareUpdateModel (right)
			};
		}

		RemoteFirmwareUpdateInfo CreateDemoFirmwareUpdateModel(HearingInstrumentDataModel hi)
		{
			if (hi == null)
				return null;

			return new RemoteFirmwareUpdateInfo
			{
				HearingInstrument = hi.ToInfo(),
				RfuId = RfuDemoId,
				FirmwareVersion = "D1C01090101"
			};
		}

		/// <summary>
		/// Like a demo package, but it also carries the update and restore data from the embedded
		/// JSON resource.
		/// </summary>
		RemoteFirmwareUpdateInfo CreateSimulationPackage(HearingInstrumentInfo hi)
		{
			if (hi == null)
				return null;

			return new RemoteFirmwareUpdateInfo
			{
				HearingInstrument = hi,
				RfuId = RfuDemoId,
				FirmwareVersion = "D1C01090101",
				UpdateData = GetSimulatedRfuUpdateData(hi),
				RestoreData = GetSimulatedRfuRestoreData(hi)
			};
		}

		FirmwareUpdateData GetSimulatedRfuUpdateData(HearingInstrumentInfo hi)
		{
			// Reads the embedded resource from the assembly that holds Strings and deserializes it
			// with Json.NET.
			using (var sr = new System.IO.StreamReader(typeof(Strings).GetTypeInfo().Assembly.GetManifestResourceStream("Resources.L674P674C40_OK.json")))
				return Newtonsoft.Json.JsonConvert.DeserializeObject<FirmwareUpdateData>(sr.ReadToEnd());
		}

		/// <summary>
		/// Restore data uses the same resource content, deserialized again into a separate object.
		/// </summary>
		FirmwareUpdateData GetSimulatedRfuRestoreData(HearingInstrumentInfo hi)
		{
			return GetSimulatedRfuUpdateData (hi);
		}

		void BuildDemoDataDictionary()
		{
			var packages = CreateDemoPackages();
			foreach(var package in packages)
			{
				dataDictionary.Add(package.HearingInstrument.HIIDAsString, package);
			}


		}

		/// <summary>
		/// Simulation adds one package per configured instrument and returns before ClearFlows, so
		/// cached flows stay. The cloud path fetches data only for status entries that match a
		/// registered instrument, reports each one as AvailableForUpdate, and lets a version given
		/// in the status override the fetched one. Entries are overwritten by key rather than
		/// added, and the dictionary is not cleared first.
		/// </summary>
		async System.Threading.Tasks.Task BuildDataDictionary()
		{
			try
			{
				var hiPair = GetHIsForRFU();
				var leftModel = hiPair.Item1;
				var rightModel = hiPair.Item2;

				if (RfuInstallation.SimulateRfuInstallation)
				{
					foreach (var hi in new [] { leftModel, rightModel })
					{
						if (hi != null)
							dataDictionary[hi.HIIDAsString] = CreateSimulationPackage(hi);
					}
					return;
				}
				else
				{
					var rfuStatus = await CloudManager.RFU.GetRfuStatusAsync();

					foreach (RemoteFirmwareUpdateDataModel rfDataModel in rfuStatus)
					{
						var hiId = rfDataModel.HearingInstrument.ToInfo().HIIDAsString;
						var hi = GetMatchingHi(hiId, leftModel, rightModel);

						if (hi != null)
						{
							// Only the instrument for the matching side is passed; the other side
							// is passed as null.
							var info = await CloudManager.RFU.GetRfuDataAsync(rfDataModel.RFUID, hi.EarSide == Earside.Right ? rightModel : null, hi.EarSide == Earside.Left ? leftModel : null);
							dataDictionary[hiId] = info;

							await CloudManager.RFU.UpdateRfuStatusAsync(new RemoteFirmwareUpdateDataModel
							{
								FirmwareVersion = info.FirmwareVersion,
								HearingInstrument = hi.ToHIDataModel(),
								RFUID = info.RfuId,
								RFUType = CyveZo.XPlatform.CloudCommonData.RemotePackageDataTypeRFU.Firmware,
								Status = RFUStatus.AvailableForUpdate,
							});

							logger.Trace("RFU id: {0}", rfDataModel.RFUID);
							if (rfDataModel.FirmwareVersion != null)
								dataDictionary[hiId].FirmwareVersion = rfDataModel.FirmwareVersion;
						}
					}
				}

				// Fresh cloud data makes any cached flow outdated, so it is dropped and flow is
				// reset; CreateItemsAsync then builds a new one.
				ClearFlows();
			}
			catch (Exception e) when (e is global::Common.NoNetworkException || e is TaskCanceledException)
			{
				// Offline: the first cached flow is used whether or not it was aborted, and only
				// the log message differs.
				flow = ROSCacheHelper.RfuCache.Items.FirstOrDefault();
				if (flow != null)
				{
					if (flow.InstallationAbortedFromBatteryFailure)
					{
						logger.Trace("Found an aborted RFU flow, and will load its data instead of data from the cloud");
					}
					else
					{
						logger.Trace("Found a previous RFU flow, and will load its data instead of data from the cloud");
					}
					
					// The page now shares the cached flow's dictionary, and because flow is set,
					// CreateItemsAsync does not build a new flow.
					dataDictionary = flow.DataDictionary;
				}
				else
				{
					dataDictionary.Clear();
					// With no cache, the exception is rethrown: a network error leads to the
					// dialog in CreateItems, and a task cancellation passes through its filter.
					throw;
				}
			}
			catch (Exception e) when (e is ServiceException || e.InnerException is ServiceException)
			{
				logger.Error(e, "CloudManager.GetRfuStatusAsync ended in a service exception");
				dataDictionary.Clear();
			}
			catch (Exception e)
			{
				logger.Error(e, "CloudManager.GetRfuStatusAsync ended in an exception");
				dataDictionary.Clear();
				throw;
			}
		}

		void ClearFlows()
		{
			flow = null;
			ROSCacheHelper.RfuCache.Items.Clear();
			ROSCacheHelper.RfuCache.Save();
		}

		/// <summary>
		/// The left instrument is checked first.
		/// </summary>
		HearingInstrumentInfo GetMatchingHi(string id, HearingInstrumentInfo left, HearingInstrumentInfo right)
		{
			if (left?.HIIDAsString == id)
				return left;
			if (right?.HIIDAsString == id)
				return right;
			return null;
		}

		/// <summary>
		/// An instrument in the NotConfigured state is treated as absent.
		/// </summary>
		HearingInstrumentInfo GetHI(Earside side)
		{
			var hi = side == Earside.Left ?  CloudManager.CurrentRegistrationInfo.HILeft :  CloudManager.CurrentRegistrationInfo.HIRight;

			if (hi != null && hi.State == Model.HearingInstrumentState.NotConfigured)
				return null;

			return hi?.ToInfo();
		}

		/// <summary>
		/// Sends the same status for each configured side, left first, one request after the other.
		/// </summary>
		async System.Threading.Tasks.Task UpdateRfuStatus(string rfuId, RFUStatus status, RemotePackageDataTypeRFU rfuType)
		{
			var left = GetHI(Earside.Left);
			var right = GetHI(Earside.Right);

			if (left != null)
			{
				var rfDataModel = new RemoteFirmwareUpdateDataModel
				{
					HearingInstrument = left.ToHIDataModel(),
					RFUID = rfuId,
					RFUType = rfuType,
					Status = status,
					TargetedFirmwareVersion = ""
				};

				await CloudManager.RFU.UpdateRfuStatusAsync(rfDataModel);
			}

			if (right != null)
			{
				var rfDataModel = new RemoteFirmwareUpdateDataModel
				{
					HearingInstrument = right.ToHIDataModel(),
					RFUID = rfuId,
					RFUType = rfuType,
					Status = status,
					TargetedFirmwareVersion = ""
				};

				await CloudManager.RFU.UpdateRfuStatusAsync(rfDataModel);
			}
		}

		/// <summary>
		/// In demo and simulation modes, notes are built locally. Otherwise, notes are fetched for
		/// the package's firmware version and the entry whose HIID matches the package's instrument
		/// is chosen. A missing entry or a failed call yields a model whose text starts with
		/// "Error:" instead of throwing.
		/// </summary>
		async System.Threading.Tasks.Task<RFUReleaseNotesDataModel> GetReleaseNotes (RemoteFirmwareUpdateInfo info)
		{
			if (IsInDemoMode)
				return GetDemoReleaseNotes (info.HearingInstrument.EarSide);

			if (RfuInstallation.SimulateRfuInstallation)
			{
				return new RFUReleaseNotesDataModel
				{ 
					MarketingInfoId = 1,
					MarketingInfo = @"Simulated release notes: Lorem ipsum dolor sit amet, consectetur adipiscing elit. Aenean mollis nisl in vulputate scelerisque. Nulla facilisi. Praesent sed tortor aliquam, placerat lectus eu, mollis libero. Sed viverra lectus velit, eu imperdiet nunc luctus ornare. Phasellus a pharetra nisi. Ut quis mi euismod, accumsan augue in, convallis massa. Maecenas orci nisi, ullamcorper eu orci non, pellentesque sollicitudin ante. Nullam ac rutrum ipsum. In interdum in ipsum ut malesuada. Phasellus at lacus elit. Etiam consectetur rutrum arcu, quis euismod ex vulputate quis."
				}; 
			}
		
			try {
				var notesDictionary = await CloudManager.RFU.GetRFUReleaseNotesAsync(info.FirmwareVersion);
				var hiIdToMatch = info.HearingInstrument.ToHIDataModel ().HIID;
				var notes = notesDictionary.FirstOrDefault(x => x.HearingInstrument.HIID == hiIdToMatch);

				if (notes == null)
				{
					notes = new RFUReleaseNotesDataModel();
					notes.MarketingInfo = "Error: No release notes found";
				}
				return notes;	
			}
			catch (Exception e)
			{
				return new RFUReleaseNotesDataModel() { MarketingInfo = "Error: " + e.Message };
			}
		}

		/// <summary>
		/// Item1 is left and Item2 is right; each is null when there is no registration or when
		/// that side is NotConfigured.
		/// </summary>
		Tuple<HearingInstrumentInfo, HearingInstrumentInfo> GetHIsForRFU ()
		{
			HearingInstrumentInfo left = null;
			HearingInstrumentInfo right = null;

			if (CloudManager.CurrentRegistrationInfo != null)
			{
				left = CloudManager.CurrentRegistrationInfo.HILeft?.ToInfo();
				right = CloudManager.CurrentRegistrationInfo.HIRight?.ToInfo();

				if (CloudManager.CurrentRegistrationInfo.HILeft != null && CloudManager.CurrentRegistrationInfo.HILeft.State == Model.HearingInstrumentState.NotConfigured)
					left = null;

				if (CloudManager.CurrentRegistrationInfo.HIRight != null && CloudManager.CurrentRegistrationInfo.HIRight.State == Model.HearingInstrumentState.NotConfigured)
					right = null;
			}

			return new Tuple<HearingInstrumentInfo, HearingInstrumentInfo> (left, right);
		}

		/// <summary>
		/// Adds a divider and then a header; every side other than Left gets the right-side text.
		/// </summary>
		void AddSideTextElements (Earside side, List<PageElementViewModel> list)
		{
			var messageText = side == Earside.Left
				? new StringsIds ("RFUFirmwareLeftHIBody")
				: new StringsIds ("RFUFirmwareRightHIBody");
			
			list.Add (new DividerPageElementViewModel () {
				BackgroundColor = RosStylingHelper.MessageTitleBackgroundColor,
				Height = 15,
				IndentationLevel = -1
			});

			list.Add (MessagePageElementViewModel.CreateHeaderWithText(messageText));
		}

		public string CurrentHiFirmwareVersion { get; private set; }
		public string NewHiFirmwareVersion { get; private set; }

		/// <summary>
		/// Returns true only when the TDI minor versions are equal (two nulls also count as equal)
		/// and the CDI versions are also equal; if the minors differ, it returns false without
		/// comparing CDI.
		/// </summary>
		bool AnyRFUVersionBlockers(string rfuFirmware, string hiFirmware)
		{
			if (Model.HearingInstrumentInfo.GetTDIVersion(rfuFirmware)?.Minor == Model.HearingInstrumentInfo.GetTDIVersion(hiFirmware)?.Minor)
			{
				int cdiVersionRFUFirmware = Model.HearingInstrumentInfo.GetFWVersionToCDIOrFDIVersion(rfuFirmware,true);
				int cdiVersionHIFirmware = Model.HearingInstrumentInfo.GetFWVersionToCDIOrFDIVersion(hiFirmware,true);

				return (cdiVersionRFUFirmware == cdiVersionHIFirmware);
			}
			return false;
		}

		void ShowRFUInstallationErrorDialog()
		{
			// The OK button has no command, so it only dismisses the dialog.
			var okButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ROSNewRSRButtonOk"), null);
			DialogViewModel.ShowDialog(new StringsIds("CompatibilityHeader"), new StringsIds("RFUInstallationFailedText"), new[] { okButton }, UITestIDs.DialogBoxRFUInstallationError);
		}

		/// <summary>
		/// Exposes the private check so tests can call it.
		/// </summary>
		public bool UnitTest_AnyRFUVersionBlockers(string rfuFirmware, string hiFirmware)
		{
			return AnyRFUVersionBlockers(rfuFirmware, hiFirmware);
		}
	}
}

/*
 * Shows the restore page listing the rollback options for the connected instruments.
 * AvailableRollbackInfos filters RftCache's rollback records to the registered instrument ids, or
 * takes all of them in demo mode. CreateItems picks one record and shows rows for its packages.
 * When outside demo mode every record lacks a rollback package, OnItemsCreatedAsync instead starts
 * a new RollBackDispenser flow for the first record. It then adds a continue button that opens
 * InstallGuideViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.ROS.Common;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Gandalf.Managers.NotificationPermission;
using MvvmCross.Platform;
using Cloud;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ROS.UpdatesAndRequests;

namespace Gandalf.ROS.InstallRfx
{
    public class RollbackViewModel : RfxPageViewModel
    {
        public RollbackViewModel() : base()
        {
            // Hides the wizard status on this page.
            WizardStatusViewModel.ShowView = false;
        }

		protected override void OnInitComplete()
		{
            base.OnInitComplete();
			Title = CreateTitle(new StringsIds("RFTRestoreTitle"));
		}

        protected override void OnItemsCreatedAsync()
        {
            base.OnItemsCreatedAsync();

            // Each ToArray reruns the iterator, so it reads the current registration and cache at
            // that moment.
            var connectedRftInfos = AvailableRollbackInfos.ToArray();

            // The Length check is needed because All is true for an empty array. Two records with
            // no rollback package add the button, while one record that has a package adds none.
            if (!IsInDemoMode && connectedRftInfos.Length > 0 && connectedRftInfos.All(x => x.RollbackPackage == null))
            {
                var args = new PageViewModelInitArguments()
                {
                    RfxId = connectedRftInfos[0].RftId,
                    ItemType = HIUpdateItemType.RFT,
                    InstallAction = PageViewModelAction.RollBackDispenser
                };

                // This replaces the page's state with a new flow under a fresh Guid. args.FlowId
                // then ties the install guide to that flow.
                StateData = StateDataManager.StartNew(System.Guid.NewGuid());
                StateData.LauncherParent = this;
                StateData.ItemType = HIUpdateItemType.RFT;
                StateData.RfxId = args.RfxId;
                StateData.Action = args.InstallAction;
                args.FlowId = StateData.Id;
                // GetByRftId uses Single, so this throws unless exactly one cached item has the
                // record's RftId.
                var installItem = RftCache.GetByRftId(args.RfxId);
                StateData.InstallData = RftInstallationData.Create(installItem);

                // The second delegate always returns true, so the button is always enabled.
                var button = CreateButton(new SimplePageButtonCommand(a =>
                {
                    ShowViewModel<InstallGuideViewModel>(args);
                }, a =>
                {
                    return true;
                }), CreateAlternateButtonLabel(new StringsIds("ROSRollbackContinueButtonLabel")));

                Footer.AddButton(button);
            }
        }

        private IEnumerable<RftRollBackInfo> AvailableRollbackInfos
		{
			get
			{
                if (IsInDemoMode)
                {
                    foreach (var rollbackInfo in RftCache.RollbackInfos)
                    {
                        yield return rollbackInfo;
                    }
                }
                else
                {
				    // Outside demo mode the current registration must exist. Ids are matched with
				    // default case-sensitive string equality.
				    var connectedHiIds = CloudManager.CurrentRegistrationInfo.HearingInstrumentInfos.Select(x => x.HIIDAsString).ToArray();

				    foreach (var rollbackInfo in RftCache.RollbackInfos)
				    {
					    if (connectedHiIds.Contains(rollbackInfo.HIID))
					    {
						    yield return rollbackInfo;
					    }
				    }
                }
			}
		}

        protected async override Task<PageElementViewModel[]> CreateItems()
        {
            var hintText = MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("ROSRollbackMessageLabel"));
	        var connectedRftInfos = AvailableRollbackInfos.ToArray();
	        // The choice prefers a record with a rollback package. For [A without, B with] it
	        // picks B; for [A without, C without] it picks A and uses the dispenser-only hint.
	        var firstAvailableRft = connectedRftInfos.FirstOrDefault(x => x.RollbackPackage != null);
	        if (firstAvailableRft == null && connectedRftInfos.Length > 0)
	        {
		        firstAvailableRft = connectedRftInfos[0];
	        }

	        // Since records with a package are preferred, a chosen record without one means no
	        // available record has a rollback package.
	        if (firstAvailableRft != null && firstAvailableRft.RollbackPackage == null)
	        {
		        hintText = MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("ROSRollbackDispenserOnlyMessageLabel"));
	        }

			// Header messages built from a default StringsIds surround the title and the hint.
			var items = new List<PageElementViewModel>()
            {
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                MessagePageElementViewModel.CreateHeaderWithText(new StringsIds("ROSRollbackTitleLabel")),
                hintText,
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds())
            };

			// Outside demo mode, a dispenser-only record gets no package rows, because
			// OnItemsCreatedAsync offers the continue button instead. In demo mode, rows appear
			// for whichever packages exist.
			if (firstAvailableRft != null && (IsInDemoMode || firstAvailableRft.RollbackPackage != null))
	        {
				if (firstAvailableRft.RollbackPackage != null)
				{
					// The rollback row is added before the dispenser row; both carry the record's
					// RftId and the shared state manager.
					items.Add(new UpdateAndRequestPageElementViewModel(firstAvailableRft.RollbackPackage, firstAvailableRft.RftId, StateDataManager, this));
				}
				if (firstAvailableRft.DispenserPackage != null)
				{
					items.Add(new UpdateAndRequestPageElementViewModel(firstAvailableRft.DispenserPackage, firstAvailableRft.RftId, StateDataManager, this));
				}
	        }

            return await Task.FromResult(items.ToArray());
        }

        protected override string LeaveView()
        {
            return "RollBackPreviousRFTPackageInstallation";
        }
    }
}

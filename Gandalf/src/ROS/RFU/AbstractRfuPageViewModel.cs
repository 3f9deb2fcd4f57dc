/*
 * Base view model for the firmware-update flow pages: it sets the shared title, records
 * navigation, and builds the close and cancel toolbar buttons. CancelFlow records a leave event,
 * closes the launcher, then notifies, disposes and clears the flow state before the base cancel
 * runs. The close button reads the launcher's parent before calling CancelFlow, because CancelFlow
 * clears StateData.
 */
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ROS.RFU
{
    public abstract class AbstractRfuPageViewModel : ROSPageViewModel<RfuFlowManager, RfuFlow>
    {
        public AbstractRfuPageViewModel()
        {
            Title = CreateTitle(new StringsIds(StringsIds.Strings.MyCyvezoAssistMenuTitleFirmwareUpdates));

            Tracker.NavigationEvent().NavigatedTo(CyveZo.App.Tracking.Gandalf.Events.ViewType.Flow);
        }

        protected override void CancelFlow()
        {
            if (StateData != null)
            {
                // Records the leave against the current view before anything is closed.
                Tracker.RFUEvent().FirmwareUpdateInstalled(LeaveView(), "Leave", "NoFail");
                NavigationWillOccur();
                Close(StateData.Launcher);
                // Teardown order: the manager is detached, the flow is told it closed, then
                // disposed and nulled, so a second cancel takes the else branch.
                StateDataManager = null;

                StateData.HandleFlowClosed();
                StateData.Dispose();
                StateData = null;
            }
            else
            {
                // With no flow state the leave is recorded against the initialize page.
                Tracker.RFUEvent().FirmwareUpdateInstalled(PageViewModelBase.RFUInitializePage, "Leave", "NoFail");
            }

            base.CancelFlow();
        }

        public ToolbarButtonViewModel CreateCloseRecoveryButton(AbstractRfuPageViewModel vmToClose)
        {
            // Closes the given view model, not this one; the command is always enabled.
            var command = new SimplePageButtonCommand(vm => Close(vmToClose), vm => true);

            var label = CreateBoldButtonLabel(new StringsIds(StringsIds.Strings.RemoteOptimizationRFXInstallationLabelCloseAfterInstall));

            return CreateButton(command, label, type: ToolbarButtonType.Standard, alignment: Alignment.Center, iconAlignment: Alignment.Left);
        }

        public ToolbarButtonViewModel CreateCloseButton()
        {
            var command = new SimplePageButtonCommand(vm =>
            {
                // Read before CancelFlow, which sets StateData to null.
                var launcher = StateData?.LauncherParent;

                CancelFlow();

                if (launcher != null)
                    Close(launcher);
            }, vm => true);

            var label = CreateBoldButtonLabel(new StringsIds(StringsIds.Strings.RemoteOptimizationRFXInstallationLabelCloseAfterInstall));

            return CreateButton(command, label, type: ToolbarButtonType.Standard, alignment: Alignment.Center, iconAlignment: Alignment.Left);
        }

        public ToolbarButtonViewModel CreateCancelButton()
        {
            return CreateCancelButton(Alignment.Right);
        }
    }
}

/*
 * Base for entry-flow screens that show discovery progress. It turns connection-manager discovery
 * progress and idle status into a progress bar, a progress text and a status for each
 * hearing-instrument side on a ConnectionProgressViewModel. A progress event updates
 * HearingSystemDiscoverProgress, then Progressbar and the text, then both side statuses;
 * idle-status changes and OnInit refresh only the side statuses. While discovery is in None or
 * Scanning both sides show Connecting, and after that each side's status comes from the
 * configuration and the discovered status. Subclasses change the in-progress result through
 * ConnectionStatusForDiscovery and the dimming flag through ConfigureDimConnectionLines.
 */
using System.Linq.Expressions;
using Gandalf.Classes;
using Gandalf.ConnectionProgress;
using Gandalf.Helpers;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.EntryFlow.Elements;
using Gandalf.ViewModels.EntryFlow.StateMachine;
using Model;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowProgressBaseViewModel : EntryFlowViewModel
    {
        #region Fields

        protected ConnectionProgressViewModel connectionViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// EmptyText is set by its field initializer before this body runs, so the progress text
        /// label starts as that same object.
        /// </summary>
        public EntryFlowProgressBaseViewModel()
        {
            ProgressTextLabelModel = EmptyText;
            ProgressTextLabelModel.NormalColor = SharedThemeManager.LightTheme.Element;
            connectionViewModel = new ConnectionProgressViewModel(true);
        }
        #endregion

        #region Properties

        /// <summary>
        /// One progress tracker per view model, fed by HandleDiscoverProgressChanged and read by
        /// UpdateProgress and by subclass discovery checks.
        /// </summary>
        protected HearingSystemDiscoverProgress HearingSystemDiscoverProgress { get; } = new HearingSystemDiscoverProgress();

        protected readonly LabelViewModel EmptyText = new LabelViewModel()
        {
            Text = new StringsIds(),
            FontStyle = SharedThemeManager.LightTheme.FontStyles.CardTitle1Active
        };

        private int _progressbar;

        private LabelViewModel _progressTextLabelModel;
        #endregion Properties

        #region EntryflowViewModel overriden methods

        protected override void OnInit()
        {
            RefreshConnectionBasedOnDiscoverState();
        }

        protected override void HandleDiscoverProgressChanged(double discoverProgress)
        {
            // Progress is taken only while the last idle status is Successful or Undefined. After
            // an error status such as HINotPaired, progress events no longer move the bar, the
            // text or the side statuses.
            if(ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Successful ||
                ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Undefined)
            {
                HearingSystemDiscoverProgress.UpdateDiscoverProgress(discoverProgress);
                UpdateProgress(HearingSystemDiscoverProgress);
                RefreshConnectionBasedOnDiscoverState();
            }
        }

        protected override void HandleIdleDiscoverState(ConnectionManagerDiscoverIdleStatus discoverIdleStatus)
        {
            RefreshConnectionBasedOnDiscoverState();
        }

        /// <summary>
        /// Read-only flag computed on each read from ConfigureDimConnectionLines, which returns
        /// false unless a subclass overrides it.
        /// </summary>
        public bool DimConnectionLines => ConfigureDimConnectionLines();

        protected virtual bool ConfigureDimConnectionLines()
        {
            return false;
        }
        #endregion

        #region ViewModels

        public int Progressbar
        {
            get { return _progressbar; }
            set
            {
                // Notifies only on a real change, so repeated progress values with the same whole
                // percentage raise no event.
                if (value != _progressbar)
                {
                    _progressbar = value;
                    RaisePropertyChanged(() => Progressbar);
                }
            }
        }

        public ConnectionProgressViewModel ConnectionViewModel
        {
            get { return connectionViewModel; }
            set { connectionViewModel = value; }
        }

        public LabelViewModel ProgressTextLabelModel
        {
            get { return _progressTextLabelModel; }
            set
            {
                if (value != _progressTextLabelModel)
                {
                    _progressTextLabelModel = value;
                    RaisePropertyChanged(() => ProgressTextLabelModel);
                }
            }
        }


        #endregion

        private void UpdateProgress(HearingSystemDiscoverProgress e)
        {
            if (e == null)
                return;
            
            // The cast drops the fraction; for example, 67.8 becomes 67.
            Progressbar = (int)e.DiscoverProgress;
            ProgressTextLabelModel.Text = new StringsIds(UITestIDs.DiscoverProgress, e.DiscoverProgressFormatted);
        }

        /// <summary>
        /// For a side the system is expected to have, the result is failed if that side is missing
        /// and otherwise whatever ConnectionStatusForDiscovery gives. For an unexpected side, the
        /// result is failed only when the configuration is still Undefined yet the system reports
        /// Connected, and NotAvailable otherwise. For example, configuration Left with status
        /// RightConnected makes the left side ConnectionFailed and the right side NotAvailable.
        /// </summary>
        private ConnectionStatus ConnectionStatusForProgress(bool expected, bool missing)
        {
            if (expected)
            {
                return missing ? ConnectionStatus.ConnectionFailed : ConnectionStatusForDiscovery();
            }
            return (ConnectionManager.HearingSystemDescriptor.HearingSystemConfiguration == HearingSystemConfiguration.Undefined
                && ConnectionManager.HearingSystemDescriptor.DiscoveredHearingSystemStatus == DiscoveredHearingSystemStatus.Connected) ?
                ConnectionStatus.ConnectionFailed : ConnectionStatus.NotAvailable;
        }

        protected virtual ConnectionStatus ConnectionStatusForDiscovery()
        {
            return ConnectionStatus.ConnectionSucceeded;
        }

        /// <summary>
        /// True when discovery is Idle or ConnectedToSystem, or still Discovering after a
        /// Successful idle status.
        /// </summary>
        protected bool HiSystemIsReady()
        {
            return (ConnectionManager.DiscoverState == ConnectionManagerDiscoverState.Idle ||
            ConnectionManager.DiscoverState == ConnectionManagerDiscoverState.ConnectedToSystem ||
            (ConnectionManager.DiscoverState == ConnectionManagerDiscoverState.Discovering &&
             ConnectionManager.DiscoverIdleStatus == ConnectionManagerDiscoverIdleStatus.Successful));
        }

        private void RefreshConnectionBasedOnDiscoverState()
        {
            ExceptionHelper.CatchAll(() =>
            {
                // In the None and Scanning states both sides are shown as Connecting; any other
                // state computes each side from the hearing system descriptor.
                if (ConnectionManager.DiscoverState != ConnectionManagerDiscoverState.None &&
                ConnectionManager.DiscoverState != ConnectionManagerDiscoverState.Scanning)
                {
                    UpdateConnectionsStatus();
                }
                else
                {
                    SetupInitialState();
                }
            });
        }

        private void SetupInitialState()
        {
            connectionViewModel.LeftDeviceProgressViewModel.Status = ConnectionStatus.Connecting;
            connectionViewModel.RightDeviceProgressViewModel.Status = ConnectionStatus.Connecting;
        }

        /// <summary>
        /// A side is expected when the configuration names that side or Both.
        /// </summary>
        private void UpdateConnectionsStatus()
        {
            // The "missing" argument is true when only the other side is connected or HiFailed
            // holds, and in that case an expected side is shown as ConnectionFailed.
            SetStatusForDeviceModel(ConnectionManager.HearingSystemDescriptor.HearingSystemConfiguration == HearingSystemConfiguration.Left ||
                                    ConnectionManager.HearingSystemDescriptor.HearingSystemConfiguration == HearingSystemConfiguration.Both,
                                   ConnectionManager.HearingSystemDescriptor.DiscoveredHearingSystemStatus == DiscoveredHearingSystemStatus.RightConnected || HiFailed(),ConnectionSide.Left);

            SetStatusForDeviceModel(ConnectionManager.HearingSystemDescriptor.HearingSystemConfiguration == HearingSystemConfiguration.Right ||
                                    ConnectionManager.HearingSystemDescriptor.HearingSystemConfiguration == HearingSystemConfiguration.Both,
                                   ConnectionManager.HearingSystemDescriptor.DiscoveredHearingSystemStatus == DiscoveredHearingSystemStatus.LeftConnected || HiFailed(), ConnectionSide.Right);
        }

        /// <summary>
        /// True only when nothing is connected and the idle status is an error, meaning neither
        /// Successful nor Undefined.
        /// </summary>
        private bool HiFailed()
        {
            return ConnectionManager.HearingSystemDescriptor.DiscoveredHearingSystemStatus == DiscoveredHearingSystemStatus.NotConnected &&
                (ConnectionManager.DiscoverIdleStatus != ConnectionManagerDiscoverIdleStatus.Successful &&
                 ConnectionManager.DiscoverIdleStatus != ConnectionManagerDiscoverIdleStatus.Undefined);
        }

        /// <summary>
        /// Works out the status once and writes it to the left or the right device view; any side
        /// other than Left goes to the right view.
        /// </summary>
        private void SetStatusForDeviceModel(bool expected, bool missing, ConnectionSide side)
        {
            var status = ConnectionStatusForProgress(expected, missing);

            if (side == ConnectionSide.Left)
            {
                connectionViewModel.LeftDeviceProgressViewModel.Status = status;
            }
            else
            {
                connectionViewModel.RightDeviceProgressViewModel.Status = status;
            }
        }
    }
}

/*
 * Keeps the RFX flows in progress, keyed by Guid, in the inherited Items collection.
 * HasOngoingInstallations is true while any entry remains, and Clear removes them all.
 * RfxListViewModel is one static slot shared by every instance.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.ROS.UpdatesAndRequests;

namespace Gandalf.ROS
{
    public class RfxFlowManager : NavigationStateManager<Guid, RfxFlowStateData>
    {
        public static UpdatesAndRequestsViewModel RfxListViewModel { get; set; }

        public bool HasOngoingInstallations => Items.Count > 0;

        public void Clear()
        {
            Items.Clear();
        }

        #region Streaming mode

        /// <summary>
        /// Only the two remove-all actions query the streaming state, returning true when streaming
        /// is active. Every other action returns false without a query.
        /// </summary>
        public static async Task<bool> CheckIfMustExitStreamerProgramAsync(RfxFlowAction action)
        {
            switch (action)
            {
                case RfxFlowAction.RemoveAllUserOptions:
                case RfxFlowAction.RemoveAllUserData:
                {
                    IStreamingModeChecker streamingModeChecker = new StreamingModeChecker();
                    bool isInStreamingMode = await streamingModeChecker.IsInStreamingModeAsync();

                    if (isInStreamingMode)
                    {
                        return true;
                    }

                    break;
                }
            }

            return false;
        }

        #endregion

    }
}

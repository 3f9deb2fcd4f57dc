/*
 * Holds the state of one RFX flow: which item and item type it concerns, the page action, its
 * wizard and the cloned install data. Of these, only RfxId and ItemType are marked JsonProperty.
 */
using System;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Newtonsoft.Json;

namespace Gandalf.ROS
{
    public class RfxFlowStateData : PageViewModelNavigationStateBase
    {
        [JsonProperty]
        public string RfxId { get; set; }

        [JsonProperty]
        public HIUpdateItemType ItemType { get; set; }

        public PageViewModelAction Action { get; set; }

        public WizardStatusViewModel Wizard { get; internal set; }

        public RftInstallationData InstallData { get; set; }
    }
}

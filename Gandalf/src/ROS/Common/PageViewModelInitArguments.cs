/*
 * Navigation parameters for a page view model: flow id, RFX id, item kind and install action.
 */
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using System;

namespace Gandalf.ROS.Common
{
    public class PageViewModelInitArguments
    {
        public Guid FlowId { get; set; }
        public string RfxId { get; set; }
        public HIUpdateItemType ItemType { get; set; }
        public PageViewModelAction InstallAction { get; set; }
    }
}

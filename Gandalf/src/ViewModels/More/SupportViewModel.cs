/*
 * Shows support information as an HTML page by passing a title key and a body key to the base
 * page, and records a navigation event on construction.
 */
using Gandalf.ViewModels.Common;
using Resources;
using Gandalf.Classes;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels.More
{
    public class SupportViewModel : HtmlPageViewModel
    {
        public SupportViewModel()
            : base(new StringsIds("MoreGeneralSupportText"), new StringsIds("SupportBody", StringsLegal.SupportBody))
        {
            Tracker.NavigationEvent().NavigatedTo(ViewType.SupportView);
        }
    }
}

/*
 * Builds the manufacturer page's HTML: the base page generates the markup from its body, then two
 * markers in it are replaced, one with the GTIN string from the shared resource manager and one
 * with the app version and build year.
 */
using System.Resources;
using Common;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Resources;
using CyveZo.App.Tracking.Gandalf.Events;
using MvvmCross.Platform;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels.More
{
    public class ManufacturerViewModel : HtmlPageViewModel
    {
        private readonly string placeholder1 = "[--UDIGTIN--]";
        private readonly string placeholder2 = "[--SWVERSION--]";

        public ManufacturerViewModel()
            : base(new StringsIds("ManufacturerHeaderTitle"), new StringsIds("ManufacturerBody", StringsLegal.ManufacturerBody))
        {
			Tracker.NavigationEvent().NavigatedTo(ViewType.ManufacturerView);
        }

        /// <summary>
        /// string.Replace swaps every occurrence of each marker, and HTML that lacks a marker is
        /// returned unchanged for that marker.
        /// </summary>
        protected override string GenerateHtmlContent(string html64)
        {
            string html = base.GenerateHtmlContent(html64);

            ResourceManager resourceManager = Singleton.GetSingleton<ResourceManager>();

            var appInfo = Mvx.GetSingleton<IAppInfo>();
            // With an AppVersion of 2.1 this gives "2.1, ©" followed by the UTC year of the build
            // timestamp.
            var appVersionBuildTime = string.Format("{0}, ©{1}", appInfo.AppVersion, BuildInfo.TimeStampUtc.Year);

            html = html.Replace(placeholder1, resourceManager.GetString("GTIN")).Replace(placeholder2, appVersionBuildTime);

            return html;
        }
    }
}

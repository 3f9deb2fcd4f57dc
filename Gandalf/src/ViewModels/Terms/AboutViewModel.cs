/*
 * Backs an about page: it passes a header title key and the legal about-body text to the HTML page
 * base, offers a command that opens cloud settings, and reports a navigation event to the tracker
 * when created.
 */
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.Helpers;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.App.Tracking.Gandalf.Events;

namespace Gandalf.ViewModels.Terms
{
	public class AboutViewModel : HtmlPageViewModel
	{
		private IMvxCommand showCloudSettings;
		public AboutViewModel() : base(new StringsIds("AboutHeaderTitle"), new StringsIds("AboutBody", Resources.StringsLegal.AboutBody), true, false)
		{
			this.showCloudSettings = new MvxCommand(() => this.ShowViewModel<ViewModels.More.CloudSettingsViewModel>());

			Tracker.NavigationEvent().NavigatedTo(ViewType.None);
		}

		public IMvxCommand ShowCloudSettings
		{
			get => showCloudSettings;
			set => SetProperty(ref showCloudSettings, value); 
		}
	}
}

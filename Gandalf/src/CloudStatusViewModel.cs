/*
 * A view model that shows the status of a cloud request as bindable strings. CreateFromRsrResponse
 * maps an RSRStatus to a localized status text and copies the auto-reply message as the detail.
 * Each setter is internal and raises PropertyChanged only when the value actually changes.
 */
namespace Gandalf
{
	using Cloud;

	public class CloudStatusViewModel : MvvmCross.Core.ViewModels.MvxViewModel
	{
		private string statusText;
		private string titleText;
		private string detailText;
		private string fromText;

		public CloudStatusViewModel()
		{
		}

		/// <summary>
		/// Closed, Failed and Sent each get their own resource string, and any other status gets
		/// the undefined text. TitleText and FromText stay null.
		/// </summary>
		public static CloudStatusViewModel CreateFromRsrResponse(RSRResponseInfo info)
		{
			string rsrStatusText;

			switch (info.Status)
			{
				case RSRStatus.Closed:
					rsrStatusText = Resources.Strings.CloudStatusClosed;
					break;
				case RSRStatus.Failed:
					rsrStatusText = Resources.Strings.CloudStatusFailed;
					break;
				case RSRStatus.Sent:
					rsrStatusText = Resources.Strings.CloudStatusSent;
					break;
				default:
					rsrStatusText = Resources.Strings.CloudStatusUndefined;
					break;
			}

			return new CloudStatusViewModel()
			{
				StatusText = rsrStatusText,
				DetailText = info.AutoReplyMessage,
			};
		}

		public string StatusText
		{
			get { return this.statusText; }
			internal set
			{
				// Uses string equality, so assigning an equal string raises no notification.
				if (value == this.statusText) return;
				this.statusText = value;
				this.RaisePropertyChanged(() => StatusText);
			}
		}

		public string TitleText
		{
			get { return this.titleText; }
			internal set
			{
				if (value == this.titleText) return;
				this.titleText = value;
				this.RaisePropertyChanged("TitleText");
			}
		}

		public string DetailText
		{
			get { return this.detailText; }
			internal set
			{
				if (value == this.detailText) return;
				this.detailText = value;
				this.RaisePropertyChanged("DetailText");
			}
		}

		public string FromText
		{
			get { return this.fromText; }
			internal set
			{
				if (value == this.fromText) return;
				this.fromText = value;
				this.RaisePropertyChanged("FromText");
			}
		}
	}
}

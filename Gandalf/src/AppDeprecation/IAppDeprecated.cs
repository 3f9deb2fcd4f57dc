namespace Gandalf.AppDeprecation
{
	using System.Threading.Tasks;

	/// <summary>
	/// Steers users of a deprecated app to a replacement app through a dialog and notifications.
	/// </summary>
	public interface IAppDeprecated
	{
		bool IsDeprecated();
		Task ShowDialog();
		void StartScheduledNotifications();
		void SendNotification();
		void HandleNotification();
		/// <summary>
		/// The argument chooses whether pending notifications are also cleared while checking.
		/// </summary>
		bool HasPendingNotifications(bool clearPendingNotifications);

		/// <summary>
		/// If this is a deprecated app and we have a pending notification, open the dialog.
		/// </summary>
		Task RunRuleFromWelcomeScreen();
	}
}

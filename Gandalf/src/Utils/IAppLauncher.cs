/*
 * Checks for an app, opens it, or opens its store page, all by application ID.
 */
namespace Gandalf.Utils
{
	public interface IAppLauncher
	{
		bool CanOpenApp(string applicationId);
		void OpenApp(string applicationId);
		void OpenStore(string applicationId);
    }
}

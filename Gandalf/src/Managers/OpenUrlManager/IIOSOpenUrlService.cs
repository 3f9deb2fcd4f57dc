/*
 * iOS URL helpers: open the MFi settings page, and test whether a URL can be opened.
 */
using System.Threading.Tasks;

namespace Gandalf.Managers.OpenUrlManager
{
	public interface IIOSOpenUrlService
	{
		Task<bool> OpenMFISettings();
		bool CanOpenUrl(string url);
    }
}

/*
 * Declares an async startup rule: a match test, an action, and demo-mode visibility.
 */
using System.Threading.Tasks;

namespace Gandalf.Managers.StartupManager.Rules
{
	public interface IRuleAsync
	{
		bool ShowInDemoMode {get;}
		Task<bool> IsMatchAsync();
		Task<bool> ExecuteAsync();
	}
}

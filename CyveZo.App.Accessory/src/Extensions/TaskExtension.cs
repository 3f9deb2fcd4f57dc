/*
 * Awaits a task inside an async void method, so a caller can start it without awaiting it; any
 * exception is logged here instead of escaping.
 */
using System.Threading.Tasks;
using Common.Logging;

namespace CyveZo.App.Accessory.Extensions {
	public static class TaskExtension
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(TaskExtensions));		
		public static async void FireAndForgetSafeAsync(this Task task)
		{
			try
			{
				await task;
			}
			catch (System.Exception ex){
				logger.Error(ex, "FireAndForgetSafeAsync exception");
			}
		}
	}

}

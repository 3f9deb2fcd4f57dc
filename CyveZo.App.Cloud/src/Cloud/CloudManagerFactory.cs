/*
 * Creates CloudManager through its Initialize task, with no declared dependencies, and reports
 * Manual initialization mode.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Common;
using Model;

namespace Cloud
{
	public class CloudManagerFactory : IManagerFactory
	{
		public Task<object> CreateInstance()
		{
			return new CloudManager().Initialize();
		}

		public List<System.Type> Dependencies
		{
			get { return null; }
		}

		public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Manual;
	}
}

/*
 * Creates the hearing model for the app's manager setup. It captures the device and platform
 * flags, the demo configuration and the checker factory up front, and hands them to Initialize
 * each time CreateInstance runs.
 */
using CyveZo.App.Common;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
	public class HearingModelFactory : IManagerFactory
	{
	    private readonly bool _runningInDevice;
	    private readonly bool _runningOnDroid;
	    private readonly IDemoModeConfiguration _demoModeConfiguration;
	    private readonly ICreator<HearingInstrumentCheckerBase> _hearingInstrumentCheckerFactory;

	    public HearingModelFactory(bool runningInDevice, bool runningOnDroid, IDemoModeConfiguration demoModeConfiguration, ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory)
		{
			_runningInDevice = runningInDevice;
			_runningOnDroid = runningOnDroid;
			_demoModeConfiguration = demoModeConfiguration;
			_hearingInstrumentCheckerFactory = hearingInstrumentCheckerFactory;
		}

		public async Task<object> CreateInstance()
		{
			// Each call builds and initializes a new model, and Initialize awaits the persistence
			// manager singleton.
			return await new HearingModel().Initialize(_runningInDevice, _runningOnDroid, _demoModeConfiguration, _hearingInstrumentCheckerFactory);
		}

		/// <summary>
		/// Names the persistence manager that Initialize fetches, and each read returns a new list.
		/// </summary>
		public List<System.Type> Dependencies => new List<System.Type> { typeof(IPersistenceManager) };

		public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Parallel;
	}
}

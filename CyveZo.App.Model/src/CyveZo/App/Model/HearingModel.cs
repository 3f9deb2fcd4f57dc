/*
 * Holds the hearing model, which keeps a live and a demo hearing system, exposes one of them as
 * the current system, and raises change events whenever that choice changes. Initialize must run
 * before anything else. It fetches the tracer, configuration and persistence singletons that the
 * lazily built hearing systems are constructed with, and it registers the model version with
 * persistence. Toggling DemoMode swaps the current system, and leaving demo mode drops the cached
 * demo system.
 */
using CyveZo.App.HI;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Persistence;
using CyveZo.App.Tracing;

namespace CyveZo.App.Model
{
	public class HearingModel : NotifyPropertyChangedBase, IHearingModel
	{
		private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<HearingModel>();

		private const int HearingModelVersion = 30;

		private ITracer _tracer;
		private ConfigurationManager _configurationManager;

		private IPersistenceManager _persistenceManager;
		private IHearingSystem _currentHearingSystem;
		private IDemoModeConfiguration _demoModeConfiguration;

		private IHearingSystem _demoHearingSystem;

		private IHearingSystem _liveHearingSystem;

		private bool _demoMode;

		internal HearingModel()
		{
		}

		/// <summary>
		/// Returns the same instance so the factory can construct and initialize in one awaited
		/// expression.
		/// </summary>
		internal async Task<HearingModel> Initialize(bool runningInDevice, bool runningOnDroid, IDemoModeConfiguration demoModeConfiguration, ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory)
		{
			Logger.Trace("HearingModel Constructor RunningInDevice: {0} RunningOnDroid: {1}", runningInDevice, runningOnDroid);

			RunningInDevice = runningInDevice;
			RunningOnDroid = runningOnDroid;
			_demoModeConfiguration = demoModeConfiguration;
			// Stays null when no demo configuration is given.
			DemoModeProgramNameTranslator = demoModeConfiguration?.Translator;
			HearingInstrumentCheckerFactory = hearingInstrumentCheckerFactory;

			_tracer = await Singleton.Get<ITracer>();
			_configurationManager = await Singleton.Get<ConfigurationManager>();
			_persistenceManager = await Singleton.Get<IPersistenceManager>();

			_persistenceManager.HearingModelVersion(HearingModelVersion);
			// Follows the current DemoMode flag, so a model never switched to demo starts on the
			// live system, and the first set raises both events with a null old system.
			CurrentHearingSystem = (DemoMode) ? DemoHearingSystem : LiveHearingSystem;

			return this;
		}

		public event CurrentHearingSystemChanged CurrentHearingSystemChanged;

		public event EventHandler<HearingSystemChangedEventArgs> HearingSystemChanged;

		public bool RunningInDevice { get; private set; }

		public bool RunningOnDroid { get; private set; }

		public HearingInstrumentCheckerBase HearingInstrumentChecker
		{
			// Each read asks the factory for a new checker and blocks on the returned task.
			get { return HearingInstrumentCheckerFactory.CreateInstance().Result; }
		}

		internal DemoModeProgramNameTranslator DemoModeProgramNameTranslator { get; private set; }
		
		public ICreator<HearingInstrumentCheckerBase> HearingInstrumentCheckerFactory { get; private set; }

		/// <summary>
		/// Built on first use with the fields Initialize fills, so reading it before Initialize
		/// would pass null tracer, persistence and configuration.
		/// </summary>
		private IHearingSystem DemoHearingSystem  => _demoHearingSystem ?? (_demoHearingSystem = new HearingSystem(this, _tracer, _persistenceManager, _configurationManager, true, _demoModeConfiguration));

		public IHearingSystem LiveHearingSystem  => _liveHearingSystem ?? (_liveHearingSystem = new HearingSystem(this, _tracer, _persistenceManager, _configurationManager, false, _demoModeConfiguration));

		public IHearingSystem CurrentHearingSystem
		{
			get
			{
				return _currentHearingSystem;
			}
			private set
			{
				// Reference comparison, so assigning the instance already current raises no
				// events.
				if (value == _currentHearingSystem)
				{
					return;
				}

				Logger.Trace("SetCurrentHearingSystem: {0} ", (DemoMode) ? "Demo" : "Live");

				var old = _currentHearingSystem;
				_currentHearingSystem = value;

				CurrentHearingSystemChanged?.Invoke(old, _currentHearingSystem);
				HearingSystemChanged?.Invoke(this, new HearingSystemChangedEventArgs(old, _currentHearingSystem));
			}
		}

		public bool DemoMode
		{
			get
			{
				return _demoMode;
			}
			set
			{
				if (value == _demoMode)
				{
					return;
				}

				Logger.Trace("SetDemoMode: {0}", value);

				// Updated before the switch so the trace in the CurrentHearingSystem setter
				// reports the new mode.
				_demoMode = value;
				CurrentHearingSystem = (_demoMode) ? DemoHearingSystem : LiveHearingSystem;

				if (!_demoMode)
				{
					// Cleared only after the switch, so the events still carry the old demo
					// instance; enabling demo mode again builds a fresh one.
					_demoHearingSystem = null;
				}

				RaisePropertyChanged(() => DemoMode);
			}
		}

		public IDemoModeConfiguration DemoModeConfiguration => _demoModeConfiguration;

		internal void TriggerSystemCompleted()
		{
			// Passes the current system as both old and new, so listeners are notified without any
			// switch taking place.
			CurrentHearingSystemChanged?.Invoke(_currentHearingSystem, _currentHearingSystem);
			HearingSystemChanged?.Invoke(this, new HearingSystemChangedEventArgs(_currentHearingSystem, _currentHearingSystem));
		}
	}
}

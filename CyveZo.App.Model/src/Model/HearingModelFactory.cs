/*
 * Builds the hearing model for a manager registry. The constructor stores the platform flags, demo
 * configuration JSON, program-name delegate and checker factory, and CreateInstance hands them to
 * a new HearingModel wrapped in an already completed task. Dependencies names the two services
 * that the HearingModel constructor fetches through Singleton.Get and blocks on.
 */
using Common;
using Common.ErrorHandling;
using Persistence;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Model
{
    /// <summary>
    /// Factory class for creating instance of HearingModel
    /// </summary>
    public class HearingModelFactory : IManagerFactory
    {
        /// <summary>
        /// These initial values are always replaced by the constructor.
        /// </summary>
        private readonly bool runningInDevice = true;
        private readonly bool runningOnDroid = false;
        private readonly string demoModeConfigurationJSON;
        private readonly GetDemoModeProgramName getDemoModeProgramName;
        private readonly ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory;

        /// <summary>
        /// Create a new hearing model with default configuration settings
        /// </summary>
        public HearingModelFactory(bool runningInDevice, bool runningOnDroid, String demoModeConfigurationJSON, GetDemoModeProgramName getDemoModeProgramName,  ICreator<HearingInstrumentCheckerBase> hearingInstrumentCheckerFactory  ) 
        {
            this.runningInDevice = runningInDevice;
            this.runningOnDroid = runningOnDroid;
            this.demoModeConfigurationJSON = demoModeConfigurationJSON;
            this.getDemoModeProgramName = getDemoModeProgramName;
            this.hearingInstrumentCheckerFactory = hearingInstrumentCheckerFactory;
        }



        /// <summary>
        /// Create new hearing model instance.
        /// </summary>
        /// <returns></returns>
        public Task<object> CreateInstance()
        {
            // The HearingModel constructor runs synchronously here and waits on its Singleton
            // lookups. When runningInDevice is false, its DemoMode is always true.
            return Task.FromResult((object)(new HearingModel(runningInDevice, runningOnDroid, demoModeConfigurationJSON, getDemoModeProgramName, hearingInstrumentCheckerFactory)));
        }

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public List<Type> Dependencies { get { return new List<Type>() { typeof(LogManager), typeof(IPersistenceManager) }; } }

        public ManagerInitializationMode InitializationMode { get { return ManagerInitializationMode.Singleton; } }
    }

}

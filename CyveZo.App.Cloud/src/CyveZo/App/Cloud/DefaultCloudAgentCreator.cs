/*
 * Creates a cloud agent by building a CAWrapper from the app's persistence, hearing-model, network
 * and locale services and having it initialise with the given configuration and registration info.
 * The short overload resolves those services from Singleton one after another and then delegates
 * to the long overload, which a caller holding its own service instances can use directly.
 */
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Model.Managers;
using CyveZo.App.Persistence;

namespace CyveZo.App.Cloud
{
    internal class DefaultCloudAgentCreator : ICloudAgentCreator
    {
        public async Task<ICloudAgent> CreateCloudAgent(ConfigurationData configuration, AppRegistrationInfo appRegistrationInfo)
        {
            var persistenceManager = await Singleton.Get<IPersistenceManager>();
            var hearingModel = await Singleton.Get<IHearingModel>();
            var networkMonitor = await Singleton.Get<INetworkMonitor>();
            var deviceLocaleManager = await Singleton.Get<IDeviceLocaleManager>();
            return await CreateCloudAgent(persistenceManager, hearingModel, networkMonitor, deviceLocaleManager, configuration, appRegistrationInfo);
        }

        public Task<ICloudAgent> CreateCloudAgent(IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, IDeviceLocaleManager deviceLocaleManager,
            ConfigurationData configuration, AppRegistrationInfo appRegistrationInfo)
        {
            // Nothing caches the wrapper, so each call builds and initialises a new one.
            var cloudWrapper = new CAWrapper(persistenceManager, hearingModel, networkMonitor, deviceLocaleManager);

            return cloudWrapper.InitCloudAgentAsync(configuration, appRegistrationInfo);
        }
    }
}

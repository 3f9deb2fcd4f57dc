/*
 * Produces cloud agents asynchronously from configuration and app registration info. The second
 * overload also receives persistence, hearing model, network monitor and locale manager
 * dependencies, which the first does not take.
 */
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Model;
using CyveZo.App.Model.Configuration;
using CyveZo.App.Model.Managers;
using CyveZo.App.Persistence;

namespace CyveZo.App.Cloud
{
    interface ICloudAgentCreator
    {
        Task<ICloudAgent> CreateCloudAgent(ConfigurationData configuration, AppRegistrationInfo appRegistrationInfo);

        Task<ICloudAgent> CreateCloudAgent(
            IPersistenceManager persistenceManager,
            IHearingModel hearingModel,
            INetworkMonitor networkMonitor,
            IDeviceLocaleManager deviceLocaleManager,
            ConfigurationData configuration,
            AppRegistrationInfo appRegistrationInfo);
    }
}

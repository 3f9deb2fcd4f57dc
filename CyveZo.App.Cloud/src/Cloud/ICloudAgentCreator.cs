/*
 * Builds a cloud agent asynchronously from a manager and configuration data.
 */
using Model.Configuration;
using System.Threading.Tasks;

namespace Cloud
{
    internal interface ICloudAgentCreator
    {
        Task<ICloudAgent> CreateCloudAgent(ICloudManager manager, ConfigurationData configuration);
    }
}

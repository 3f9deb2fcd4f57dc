/*
 * Creates a cloud agent by wrapping the manager, cast to CloudManager, in a CAWrapper and
 * initialising it with the configuration.
 */
using System.Threading.Tasks;
using Model.Configuration;

namespace Cloud {
  internal class DefaultCloudAgentCreator : ICloudAgentCreator {
    public Task<ICloudAgent> CreateCloudAgent(ICloudManager manager, ConfigurationData configuration) {
      var caWrapper = new CAWrapper(manager as CloudManager);

      return caWrapper.InitCloudAgentAsync(configuration);
    }
  }
}

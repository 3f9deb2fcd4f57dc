/*
 * Asks the cloud agent to factory-reset both registered hearing instruments, passing the right
 * model before the left. The call runs inside the base class's InvokeCloudCall, and the result is
 * the agent's bool. DefaultChecks gives the base class NoChecks.
 */
using Common;
using Common.ErrorHandling;
using Common.Logging;
using Model;
using Model.Configuration;
using Persistence;

namespace Cloud
{
    internal class CloudFactoryReset : CloudBase, ICloudFactoryReset
    {
        internal override CloudCallChecks DefaultChecks
        {
            get { return CloudCallChecks.NoChecks; }
        }

        internal CloudFactoryReset(ICloudManager manager, IPersistenceManager persistenceManager, IHearingModel hearingModel, INetworkMonitor networkMonitor, ConfigurationManager configurationManager, LogManager logManager, IFileSystemAdapter fileSystemAdapter)
            : base(manager, persistenceManager, hearingModel, networkMonitor, configurationManager, logManager, fileSystemAdapter)
        {
        }

        public async System.Threading.Tasks.Task<bool> HIFactoryResetAsync()
        {
            // Registration info is read twice, once for each side, and the right model is the
            // first argument to the agent.
            return await InvokeCloudCall(async () => await (await GetCloudAgent()).HIFactoryResetAsync(GetCurrentRegistrationInfo().HIRightModel, GetCurrentRegistrationInfo().HILeftModel));
        }

        static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudHIMessage>();
    }
}

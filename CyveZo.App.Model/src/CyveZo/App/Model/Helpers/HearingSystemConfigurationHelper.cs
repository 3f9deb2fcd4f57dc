/*
 * Classifies a scanned hearing instrument by its identifiers. An OtherId of zero means monaural
 * and any other value binaural, while an OwnId of zero means the configuration is undefined.
 */
using Common.Logging;
using Model.Managers.Scanning;

namespace Model.Helpers
{
    public static class HearingSystemConfigurationHelper
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger(typeof(HearingSystemConfigurationHelper));

        public static bool IsMonaural(this BleScanHiItem hi)
        {
            return hi.OtherId == 0;
        }

        public static bool IsBinaural(this BleScanHiItem hi)
        {
            return hi.OtherId != 0;
        }

        public static bool IsConfigurationUndefined(this BleScanHiItem hi)
        {
            return hi.OwnId == 0;
        }

        /// <summary>
        /// A null network id is logged and gives false. Bimodal requires a binaural item together
        /// with an other-network id of exactly zero.
        /// </summary>
        public static bool IsBimodal(this BleScanHiItem hi, ulong? fitFittingOtherNetworkId)
        {
            if (fitFittingOtherNetworkId == null)
            {
                Logger.Trace("fitFittingOtherNetworkId was null");
                return false;
            }

            return hi.IsBinaural() && fitFittingOtherNetworkId == 0;
        }
    }
}

/*
 * Holds the process-wide Connectivity data that HearingInstrumentCheckerBase reads by default.
 * LoadHearingInstrumentCheckerJson only stores the reference, and the derived properties
 * dereference it directly, so they need it loaded first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    public static class HearingInstrumentCheckerJSON
    {
        public static Connectivity HearingInstrumentCheckerData { get; set; }

        /// <summary>
        /// Store the checker data, should be loaded once in main login page
        /// </summary>
        public static void LoadHearingInstrumentCheckerJson(Connectivity JSON)
        {
            HearingInstrumentCheckerData = JSON;
        }

        /// <summary>
        /// True when the configured platforms include Palpatine4 or Palpatine5.
        /// </summary>
        public static bool AppSupportsP4P5 => HearingInstrumentCheckerData.ProductInformationPlatform.Any(p => p == ProductInformationPlatform.Palpatine4 || p == ProductInformationPlatform.Palpatine5);
        public static List<System.Guid> Services => HearingInstrumentCheckerData.ServiceUUID;
    }
}

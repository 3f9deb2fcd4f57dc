/*
 * Static lookup tables that turn setting values, given as plain strings, into localized title ids
 * for TSG screens; the class holds no instance state and both dictionaries are built once.
 */
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;

namespace Gandalf.ViewModels.FineTuning
{
    public class TSGCommonViewModel : MvxViewModel
    {
        /// <summary>
        /// Keys match exactly and case-sensitively under the default string comparer; a value not
        /// listed makes the indexer throw KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<string, StringsIds> AmplitudeModulationValueToTitle = new Dictionary<string, StringsIds> {
            {"Off",          new StringsIds("TsgWhiteNoiseVariationsNone")},
            {"Mild",         new StringsIds("TsgWhiteNoiseVariationsSlight")},
            {"Moderate",     new StringsIds("TsgWhiteNoiseVariationsMedium")},
            {"Strong",       new StringsIds("TsgWhiteNoiseVariationsStrong")}
        };

        /// <summary>
        /// Six entries with the same lookup rules; keys include spaces and must match them exactly.
        /// </summary>
        public static readonly Dictionary<string, StringsIds> NatucyveZosUnifiedValueToTitle = new Dictionary<string, StringsIds> {
            {"Brook",                 new StringsIds("TsgNatucyveZosWaterCreek")},
            {"Ocean surf",            new StringsIds("TsgNatucyveZosBeachSurf")},
            {"Ocean waves",           new StringsIds("TsgNatucyveZosOcean")},
            {"Idyllic beach",         new StringsIds("TsgNatucyveZosCalmingWaves")},
            {"Beach waves on rock",   new StringsIds("TsgNatucyveZosBreakingWaves")},
            {"Ocean waves on shore",  new StringsIds("TsgNatucyveZosShoreline")}
        };
    }
}

/*
 * Provides an in-memory feature table for each hearing instrument platform, plus helpers that map
 * unified program environment ids to platform ids. Three static string tables, each entry
 * "name|value|id", are parsed once by the static constructor into Feature lists. A session first
 * calls PerformQueryForPlatform, which selects one list by platform and form factor; the lookup
 * methods then search that selection by id or by name and value, and CleanupQueryResult clears it.
 * The environment id converters work independently of any session; their list forms translate each
 * id and drop duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Persistence;
namespace Model
{
public class FeatureDatabaseSession
{
    /// <summary>
    /// Selection from the last PerformQueryForPlatform; null before the first query and after
    /// CleanupQueryResult. It refers to one of the shared static lists, not a copy.
    /// </summary>
    private List<Feature> featureDatabaseQueryResult;

    /// <summary>
    /// Each entry is split on '|' into feature name, value name and id; the third part is parsed
    /// with int.Parse, so a malformed entry makes the type's initialization throw.
    /// </summary>
    private static readonly String[] P5P6Features = new[]
    {
        "Directionality.BandsplitLevel|High|4",
        "Directionality.BandsplitLevel|Medium|5",
        "Directionality.BandsplitLevel|Mild|6",
        "Directionality.BandsplitLevel|Low|7",
        "Directionality.BeamwidthLevel|ABWA Narrow|12",
        "Directionality.BeamwidthLevel|ABWA Medium|13",
        "Directionality.BeamwidthLevel|ABWA Wide|14",
        "Directionality.BeamwidthLevel|ABWA Dynamic|15",
        "Pnr.Mode|Disable|24",
        "Pnr.Mode|Off - PerEnvironment|25",
        "Pnr.Mode|Off|26",
        "Pnr.Mode|Very Mild|27",
        "Pnr.Mode|Mild|28",
        "Pnr.Mode|Moderate|29",
        "Pnr.Mode|Medium|30",
        "Pnr.Mode|Strong|31",
        "Pnr.Mode|Very Strong|32",
        "Tsg.AmplitudeModulationAttenuation|Off|33",
        "Tsg.AmplitudeModulationAttenuation|Mild|34",
        "Tsg.AmplitudeModulationAttenuation|Moderate|35",
        "Tsg.AmplitudeModulationAttenuation|Strong|36",
        "Tsg.HighpassCutoffFrequency|Off|40",
        "Tsg.HighpassCutoffFrequency|500Hz|41",
        "Tsg.HighpassCutoffFrequency|750Hz|42",
        "Tsg.HighpassCutoffFrequency|1000Hz|43",
        "Tsg.HighpassCutoffFrequency|1500Hz|44",
        "Tsg.HighpassCutoffFrequency|2000Hz|45",
        "Tsg.LowpassCutoffFrequency|Off|46",
        "Tsg.LowpassCutoffFrequency|2000Hz|47",
        "Tsg.LowpassCutoffFrequency|3000Hz|48",
        "Tsg.LowpassCutoffFrequency|4000Hz|49",
        "Tsg.LowpassCutoffFrequency|5000Hz|50",
        "Tsg.LowpassCutoffFrequency|6000Hz|51",
        "Tsg.NaturalSound|Off|52",
        "Tsg.NaturalSound|Beach waves on rock-Left|53",
        "Tsg.NaturalSound|Brook-Left|54",
        "Tsg.NaturalSound|Idyllic beach-Left|55",
        "Tsg.NaturalSound|Ocean surf-Left|56",
        "Tsg.NaturalSound|Ocean waves-Left|57",
        "Tsg.NaturalSound|Ocean waves on shore-Left|58",
        "Tsg.NaturalSound|Beach waves on rock-Right|59",
        "Tsg.NaturalSound|Brook-Right|60",
        "Tsg.NaturalSound|Idyllic beach-Right|61",
        "Tsg.NaturalSound|Ocean surf-Right|62",
        "Tsg.NaturalSound|Ocean waves-Right|63",
        "Tsg.NaturalSound|Ocean waves on shore-Right|64",
        "WindNoiseReduction|Off|65",
        "WindNoiseReduction|Mild|66",
        "WindNoiseReduction|Medium|67",
        "WindNoiseReduction|Strong|68"
    };

    /// <summary>
    /// Ids in this table run without gaps from 0 to 54 in table order.
    /// </summary>
    private static readonly String[] DookuFeatures = new[] {
        "Directionality.BandsplitLevel|High|0",
        "Directionality.BandsplitLevel|Medium|1",
        "Directionality.BandsplitLevel|Mild|2",
        "Directionality.BandsplitLevel|Low|3",
        "Directionality.BeamwidthLevel|ABWA Narrow|4",
        "Directionality.BeamwidthLevel|ABWA Medium|5",
        "Directionality.BeamwidthLevel|ABWA Wide|6",
        "Directionality.BeamwidthLevel|ABWA Dynamic|7",
        "ImpulseNoiseReductionModeRecipe|Off|8",
        "ImpulseNoiseReductionModeRecipe|Mild|9",
        "ImpulseNoiseReductionModeRecipe|Moderate|10",
        "ImpulseNoiseReductionModeRecipe|Strong|11",
        "Pnr.Mode|Off|12",
        "Pnr.Mode|Very Mild|13",
        "Pnr.Mode|Mild|14",
        "Pnr.Mode|Moderate|15",
        "Pnr.Mode|Medium|16",
        "Pnr.Mode|Strong|17",
        "Pnr.Mode|Very Strong|18",
        "Pnr.Mode|Disable|19",
        "Pnr.Mode|PerEnvironment|20",
        "Tsg.AmplitudeModulationAttenuation|Off|21",
        "Tsg.AmplitudeModulationAttenuation|Mild|22",
        "Tsg.AmplitudeModulationAttenuation|Moderate|23",
        "Tsg.AmplitudeModulationAttenuation|Strong|24",
        "Tsg.HighpassCutoffFrequency|Off|25",
        "Tsg.HighpassCutoffFrequency|500Hz|26",
        "Tsg.HighpassCutoffFrequency|750Hz|27",
        "Tsg.HighpassCutoffFrequency|1000Hz|28",
        "Tsg.HighpassCutoffFrequency|1500Hz|29",
        "Tsg.HighpassCutoffFrequency|2000Hz|30",
        "Tsg.LowpassCutoffFrequency|Off|31",
        "Tsg.LowpassCutoffFrequency|2000Hz|32",
        "Tsg.LowpassCutoffFrequency|3000Hz|33",
        "Tsg.LowpassCutoffFrequency|4000Hz|34",
        "Tsg.LowpassCutoffFrequency|5000Hz|35",
        "Tsg.LowpassCutoffFrequency|6000Hz|36",
        "Tsg.LowpassCutoffFrequency|8000Hz|37",
        "Tsg.NaturalSound|Off|38",
        "Tsg.NaturalSound|Beach waves on rock-Left|39",
        "Tsg.NaturalSound|Brook-Left|40",
        "Tsg.NaturalSound|Idyllic beach-Left|41",
        "Tsg.NaturalSound|Ocean surf-Left|42",
        "Tsg.NaturalSound|Ocean waves-Left|43",
        "Tsg.NaturalSound|Ocean waves on shore-Left|44",
        "Tsg.NaturalSound|Beach waves on rock-Right|45",
        "Tsg.NaturalSound|Brook-Right|46",
        "Tsg.NaturalSound|Idyllic beach-Right|47",
        "Tsg.NaturalSound|Ocean surf-Right|48",
        "Tsg.NaturalSound|Ocean waves-Right|49",
        "Tsg.NaturalSound|Ocean waves on shore-Right|50",
        "WindNoiseReduction|Off|51",
        "WindNoiseReduction|Mild|52",
        "WindNoiseReduction|Medium|53",
        "WindNoiseReduction|Strong|54"
    };

    /// <summary>
    /// Ids here run without gaps from 0 to 27; there are no Directionality or Tsg entries.
    /// </summary>
    private static readonly String[] M1Features = new[] {
        "AgciTimeConstantMode|Slow|0",
        "AgciTimeConstantMode|Syllabic|1",
        "AgciTimeConstantMode|Fast|2",
        "AgciTimeConstantMode|Moderate|3",
        "AutoSteeringBass5Mode|Automatic|4",
        "AutoSteeringBass5Mode|Narrow|5",
        "AutoSteeringBass5Mode|Wide|6",
        "Expansion|Off|7",
        "Expansion|Mild|8",
        "Expansion|Medium|9",
        "Expansion|Moderate|10",
        "Expansion|Strong|11",
        "Expansion|TelecoilMild|12",
        "Expansion|TelecoilMedium|13",
        "Expansion|TelecoilModerate|14",
        "ImpulseNoiseReductionModeRecipe|Off|15",
        "ImpulseNoiseReductionModeRecipe|Mild|16",
        "ImpulseNoiseReductionModeRecipe|Moderate|17",
        "ImpulseNoiseReductionModeRecipe|Strong|18",
        "Pnr.Mode|Off|19",
        "Pnr.Mode|Very Mild|20",
        "Pnr.Mode|Mild|21",
        "Pnr.Mode|Moderate|22",
        "Pnr.Mode|Medium|23",
        "Pnr.Mode|Strong|24",
        "Pnr.Mode|Very Strong|25",
        "Pnr.Mode|Disable|26",
        "Pnr.Mode|PerEnvironment|27",
    };

    /// <summary>
    /// Parsed tables shared by all sessions; because a query result points at one of these lists,
    /// any change made through it would be seen by every session.
    /// </summary>
    private static readonly List<Feature> P5P6 = new List<Feature>();
    private static readonly List<Feature> Dooku = new List<Feature>();
    private static readonly List<Feature> M1 = new List<Feature>();
    /// <summary>
    /// Runs once, before the type is first used, turning every table entry into a Feature whose
    /// fourth constructor argument is the constant 1.
    /// </summary>
    static FeatureDatabaseSession()
    {
        foreach (string feature in P5P6Features)
        {
            var el = feature.Split('|');
            // For example "Pnr.Mode|Off|26" yields name "Pnr.Mode", value "Off" and id 26.
            P5P6.Add(new Feature(el[0], el[1], int.Parse(el[2]), 1));
        }

        foreach (string feature in DookuFeatures)
        {
            var el = feature.Split('|');
            Dooku.Add(new Feature(el[0], el[1], int.Parse(el[2]), 1));
        }

        foreach (string feature in M1Features)
        {
            var el = feature.Split('|');
            M1.Add(new Feature(el[0], el[1], int.Parse(el[2]), 1));
        }

    }

    /// <summary>
    /// Returns the number of features selected, or 0 when no environment ids are given; in that
    /// case the selection is an empty list rather than null, so later lookups find nothing instead
    /// of throwing.
    /// </summary>
    public int PerformQueryForPlatform(
           ProductInformationPlatform platform,
           ProductInformationFormFactor formFactor,
           List<uint> unifiedEnvironmentIdsParam)
    {
        featureDatabaseQueryResult = new List<Feature>();
        // should not be empty
        if (unifiedEnvironmentIdsParam == null || unifiedEnvironmentIdsParam.Count == 0)
            return 0;

        // An OTC form factor at or above M1 selects M1; otherwise a platform at or above Dooku
        // selects Dooku and anything lower selects P5P6. So a non-OTC device at or above Dooku
        // always gets the Dooku list. Both tests rely on the numeric order of
        // ProductInformationPlatform values.
        featureDatabaseQueryResult = ((formFactor == ProductInformationFormFactor.OTC)
        && (platform >= ProductInformationPlatform.M1))
         ? M1
         : (platform >= ProductInformationPlatform.Dooku) ? Dooku : P5P6;

        // The counts are 50 for P5P6, 55 for Dooku and 28 for M1.
        return featureDatabaseQueryResult.Count;
    }

    /// <summary>
    /// Linear search returning the name of the first feature whose id equals commandId, or null
    /// when none does. Throws InvalidOperationException when no query is active, whether none was
    /// run or CleanupQueryResult cleared it.
    /// </summary>
    public String GetFeatureNameForFeatureValueCommandId(
        ProductInformationPlatform platform,
        Byte commandId,
        uint unifiedEnvironmentIdParam)
    {
        if (featureDatabaseQueryResult == null)
            throw new InvalidOperationException();

        foreach (var feature in featureDatabaseQueryResult)
        {
            if (feature.id == commandId)
                return feature.name;
        }
        return null;
    }

    /// <summary>
    /// Collects every value of the named feature, in table order, as descriptors pairing value name
    /// and id; an unknown name gives an empty list. For example "Pnr.Mode" on Dooku gives nine
    /// descriptors, ids 12 through 20. The byte cast keeps the low eight bits, which holds every
    /// table id. Without an active query the foreach throws NullReferenceException.
    /// </summary>
    public List<FeatureValueDescriptor> GetFeatureValueDescriptorsForFeature(
        ProductInformationPlatform platform,
        String featureName,
        uint unifiedEnvironmentIdParam)
    {
        var resultItems = new List<FeatureValueDescriptor>();

        foreach (var feature in featureDatabaseQueryResult)
        {
            if (feature.name == featureName)
            {
                resultItems.Add(
                new FeatureValueDescriptor(feature.value, (byte)feature.id));
            }
        }

        return resultItems;
    }

    /// <summary>
    /// Returns the id of the first entry whose feature name and value name both match exactly
    /// (case-sensitive), or 0xFF, the same value as StandardFeatures.StandardFeatureDisabled, when
    /// none does. For example on Dooku "Tsg.LowpassCutoffFrequency" with "8000Hz" gives 37, while
    /// P5P6 has no such value and gives 0xFF.
    /// </summary>
    public Byte GetFeatureValueCommandIdForFeatureName(
           ProductInformationPlatform platform,
           String featureName,
           String featureValueName,
           uint unifiedEnvironmentIdParam)
    {
        if (featureDatabaseQueryResult == null)
            throw new InvalidOperationException();

        foreach (var feature in featureDatabaseQueryResult)
        {
            if (feature.name == featureName && feature.value == featureValueName)
                return (byte)feature.id;
        }
        return 0xFF;
    }

    /// <summary>
    /// Ends the session's query; a second call without a new query throws
    /// InvalidOperationException, as do the id and name lookups until the next query.
    /// </summary>
    public void CleanupQueryResult()
    {
        if (featureDatabaseQueryResult == null)
            throw new InvalidOperationException();
        featureDatabaseQueryResult = null;
    }
}

/// <summary>
/// Translates unified program environment ids into P5 or Dooku numbering; an id with no case of its
/// own comes back unchanged.
/// </summary>
public static class FeatureDatabaseUtility
{
    /// <summary>
    /// Several unified ids collapse onto one result: 2, 12 and 52 all give 2, and 5, 100, 110 and
    /// 111 all give 32. An unlisted id such as 10 is returned as is.
    /// </summary>
    public static uint ConvertProgramEnvironmentIdFromUnifiedToP5CyveZo(uint unifiedEnvironmentId)
    {
        uint resultProgramEnvironmentId = unifiedEnvironmentId;   // by default no translation
        switch (unifiedEnvironmentId)
        {
            case 1U:
                resultProgramEnvironmentId = 1U;
                break;
            case 2U:
                resultProgramEnvironmentId = 2U;
                break;
            case 3U:
                resultProgramEnvironmentId = 4U;
                break;
            case 4U:
                resultProgramEnvironmentId = 524288U;
                break;
            case 5U:
                resultProgramEnvironmentId = 32U;
                break;
            case 6U:
                resultProgramEnvironmentId = 256U;
                break;
            case 7U:
                resultProgramEnvironmentId = 128U;
                break;
            case 8U:
                resultProgramEnvironmentId = 2048U;
                break;
            case 9U:
                resultProgramEnvironmentId = 1024U;
                break;
            case 12U:
                resultProgramEnvironmentId = 2U;
                break;
            case 50U:
                resultProgramEnvironmentId = 8U;
                break;
            case 51U:
                resultProgramEnvironmentId = 16U;
                break;
            case 52U:
                resultProgramEnvironmentId = 2U;
                break;
            case 100U:
                resultProgramEnvironmentId = 32U;
                break;
            case 110U:
            case 111U:
                resultProgramEnvironmentId = 32U;
                break;
            default:
                // just keep the unified one as presumably not available
                break;
        }
        return resultProgramEnvironmentId;
    }

    /// <summary>
    /// A null list gives an empty list. Distinct removes ids that collapsed together, for example
    /// [2, 12, 52] becomes a single 2.
    /// </summary>
    public static List<uint> ConvertProgramEnvironmentIdsFromUnifiedToP5CyveZo(List<uint> unifiedEnvironmentIds)
    {
        var resultProgramEnvironmentIds = new List<uint>();
        if (unifiedEnvironmentIds != null)
        {
            foreach (var unifiedEnvironmentId in unifiedEnvironmentIds)
            {
                resultProgramEnvironmentIds.Add(ConvertProgramEnvironmentIdFromUnifiedToP5CyveZo(unifiedEnvironmentId));
            }
        }

        return resultProgramEnvironmentIds.Distinct().ToList();
    }

    /// <summary>
    /// Only 50, 51, 52, 100, 110 and 111 change, to 3, 4, 12, 5, 10 and 10; every other id,
    /// including 1 to 9, 12 and 13, is returned as is. So unified 51 and 4 both give 4, and 52 and
    /// 12 both give 12.
    /// </summary>
    public static uint ConvertProgramEnvironmentIdFromUnifiedToDooku(uint unifiedEnvironmentId)
    {
        uint resultProgramEnvironmentId = unifiedEnvironmentId;   // by default no translation
        switch (unifiedEnvironmentId)
        {
            case 50U:
                resultProgramEnvironmentId = 3U;
                break;
            case 51U:
                resultProgramEnvironmentId = 4U;
                break;
            case 52U:
                resultProgramEnvironmentId = 12U;
                break;
            case 100U:
                resultProgramEnvironmentId = 5U;
                break;
            case 110U:
            case 111U:
                resultProgramEnvironmentId = 10U;
                break;
            case 1U:
            case 2U:
            case 3U:
            case 4U:
            case 5U:
            case 6U:
            case 7U:
            case 8U:
            case 9U:
            default:
                // just keep the unified one as presumably not available
                break;
            case 12U:
            case 13U:
                // not currently defined for Dooku
                break;
        }
        return resultProgramEnvironmentId;
    }

    /// <summary>
    /// As in the P5 list version, null gives an empty list and duplicates are dropped; for example
    /// [4, 51] maps to [4, 4] and ends as [4].
    /// </summary>
    public static List<uint> ConvertProgramEnvironmentIdsFromUnifiedToDooku(List<uint> unifiedEnvironmentIds)
    {
        var resultProgramEnvironmentIds = new List<uint>();
        if (unifiedEnvironmentIds != null)
        {
            foreach (var unifiedEnvironmentId in unifiedEnvironmentIds)
            {
                resultProgramEnvironmentIds.Add(ConvertProgramEnvironmentIdFromUnifiedToDooku(unifiedEnvironmentId));
            }
        }
        return resultProgramEnvironmentIds.Distinct().ToList();
    }
}

}

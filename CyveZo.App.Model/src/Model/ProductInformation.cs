/*
 * Splits a device name on '.' and reads its parts by position: the first through a brand table,
 * the second through a platform table, the third as a price point token, the fourth as a product
 * code read from the left, and any later single-character parts as extension flags. The lookup
 * tables are static and built once. Only the constructor and the two parse helpers it calls set
 * the properties, so values do not change after construction. A part that fails its lookup is
 * skipped, and its property keeps the default value of its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    /// <summary>
    /// What a device name tells about the product. A name reads
    /// "{brand}.{platform}.{price point}.{project}{form factor}{battery}{microphones}{wireless}{configuration}",
    /// optionally followed by extension letters and version numbers, each as a further "."-part;
    /// for example "RS.P6.Top.BeBTE13DWHO.0.0". A part that is missing or not understood leaves its
    /// value at None.
    /// </summary>
    public class ProductInformation
    {
        /// <summary>
        /// Keyed by the first name part and compared case-sensitively; a code missing here marks
        /// the name as a private label.
        /// </summary>
        private static readonly Dictionary<string, ProductInformationBrand> Brands = new Dictionary<string, ProductInformationBrand>
        {
            { "RS", ProductInformationBrand.CyveZo },
            { "OB", ProductInformationBrand.Obrirex },
            { "FV", ProductInformationBrand.Fenvora },
            { "CB", ProductInformationBrand.CochlearCBAS },
            { "CI", ProductInformationBrand.CochlearCIL },
            { "FL", ProductInformationBrand.Fenlario },
            { "BM", ProductInformationBrand.BeMore },
        };

        /// <summary>
        /// Keyed by the second name part; an unknown code leaves Platform at its default value.
        /// </summary>
        private static readonly Dictionary<string, ProductInformationPlatform> Platforms = new Dictionary<string, ProductInformationPlatform>
        {
            { "P4", ProductInformationPlatform.Palpatine4 },
            { "P5", ProductInformationPlatform.Palpatine5 },
            { "P6", ProductInformationPlatform.Palpatine6 },
            { "D1", ProductInformationPlatform.Dooku1 },
            { "D2", ProductInformationPlatform.Dooku2 },
            { "D3", ProductInformationPlatform.Dooku3 },
        };

        /// <summary>
        /// The regular price point tokens.
        /// </summary>
        private static readonly Dictionary<PricePointToken, ProductInformationPricePoint> RegularPricePoints = new Dictionary<PricePointToken, ProductInformationPricePoint>
        {
            { PricePointToken.Top, ProductInformationPricePoint.TopSegment },
            { PricePointToken.Prm, ProductInformationPricePoint.TopSegment },
            { PricePointToken.Prp, ProductInformationPricePoint.PlusSegment },
            { PricePointToken.Pls, ProductInformationPricePoint.PlusSegment },
            { PricePointToken.Bas, ProductInformationPricePoint.BasicSegment },
            { PricePointToken.Bst, ProductInformationPricePoint.BasicTop },
            { PricePointToken.Bsp, ProductInformationPricePoint.BasicPlus },
            { PricePointToken.Bsl, ProductInformationPricePoint.BasicLow },
            { PricePointToken.Bsb, ProductInformationPricePoint.BasicBudget },
            { PricePointToken.Bdg, ProductInformationPricePoint.BudgetSegment },
            { PricePointToken.Bdt, ProductInformationPricePoint.BudgetTop },
            { PricePointToken.Bdp, ProductInformationPricePoint.BudgetPlus },
            { PricePointToken.Bdb, ProductInformationPricePoint.BudgetBasic },
            { PricePointToken.Bdl, ProductInformationPricePoint.BudgetBudgetLow },
        };

        /// <summary>
        /// Tinnitus (T..) and pediatric (P..) tokens: a segment letter (S or D: the segments, B:
        /// basic, G: budget) and a level letter (T: top, P: plus, B: basic/budget, L: low).
        /// </summary>
        private static readonly Dictionary<string, ProductInformationPricePoint> SegmentLevels = new Dictionary<string, ProductInformationPricePoint>
        {
            { "ST", ProductInformationPricePoint.TopSegment },
            { "SP", ProductInformationPricePoint.PlusSegment },
            { "SB", ProductInformationPricePoint.BasicSegment },
            { "SL", ProductInformationPricePoint.BudgetSegment },
            { "BT", ProductInformationPricePoint.BasicTop },
            { "BP", ProductInformationPricePoint.BasicPlus },
            { "BL", ProductInformationPricePoint.BasicLow },
            { "BB", ProductInformationPricePoint.BasicBudget },
            { "GT", ProductInformationPricePoint.BudgetTop },
            { "GP", ProductInformationPricePoint.BudgetPlus },
            { "GB", ProductInformationPricePoint.BudgetBasic },
            { "GL", ProductInformationPricePoint.BudgetBudgetLow },
        };

        /// <summary>
        /// Key account tokens (S.., PS..) name one level letter: T, H or O top, P or M plus, B, A
        /// or L basic, G or V budget.
        /// </summary>
        private static readonly Dictionary<char, ProductInformationPricePoint> KeyAccountLevels = new Dictionary<char, ProductInformationPricePoint>
        {
            { 'T', ProductInformationPricePoint.TopSegment }, { 'H', ProductInformationPricePoint.TopSegment }, { 'O', ProductInformationPricePoint.TopSegment },
            { 'P', ProductInformationPricePoint.PlusSegment }, { 'M', ProductInformationPricePoint.PlusSegment },
            { 'B', ProductInformationPricePoint.BasicSegment }, { 'A', ProductInformationPricePoint.BasicSegment }, { 'L', ProductInformationPricePoint.BasicSegment },
            { 'G', ProductInformationPricePoint.BudgetSegment }, { 'V', ProductInformationPricePoint.BudgetSegment },
        };

        /// <summary>
        /// Matched as prefixes of the product code after the form factor. No key is a prefix of
        /// another, so the order in which the dictionary is enumerated cannot change which one
        /// matches: for "13DWHO" only "13" fits.
        /// </summary>
        private static readonly Dictionary<string, ProductInformationBatterySize> BatterySizes = new Dictionary<string, ProductInformationBatterySize>
        {
            { "675", ProductInformationBatterySize.BAT675 },
            { "312", ProductInformationBatterySize.BAT312 },
            { "10A", ProductInformationBatterySize.BAT10A },
            { "13", ProductInformationBatterySize.BAT13 },
            { "45", ProductInformationBatterySize.BAT45 },
        };

        /// <summary>
        /// Maps the one letter read right after the battery size. The lookup also filters out what
        /// Enum.TryParse lets through, since that call also accepts a digit as a numeric enum
        /// value.
        /// </summary>
        private static readonly Dictionary<MicrophoneConfigurationToken, ProductInformationMicrophoneConfiguration> Microphones = new Dictionary<MicrophoneConfigurationToken, ProductInformationMicrophoneConfiguration>
        {
            { MicrophoneConfigurationToken.S, ProductInformationMicrophoneConfiguration.Single },
            { MicrophoneConfigurationToken.D, ProductInformationMicrophoneConfiguration.Dual },
            { MicrophoneConfigurationToken.T, ProductInformationMicrophoneConfiguration.Triple },
            { MicrophoneConfigurationToken.Q, ProductInformationMicrophoneConfiguration.Quad },
        };

        /// <summary>
        /// Longest names first, so MBTE is not read as a form factor M followed by BTE.
        /// </summary>
        private static readonly ProductInformationFormFactor[] FormFactors = Enum.GetValues(typeof(ProductInformationFormFactor))
            .Cast<ProductInformationFormFactor>()
            .Where(f => f != ProductInformationFormFactor.None)
            .OrderByDescending(f => f.ToString().Length)
            .ToArray();

        /// <summary>
        /// Parts are read strictly by position, so an empty platform part does not shift the
        /// others: "RS..Top" yields no platform but still TopSegment from the third part.
        /// </summary>
        public ProductInformation(string deviceName)
        {
            // Null is read as an empty name; splitting "" gives one empty part, which the check
            // below treats as no brand, so HasPrivateLabel stays false.
            var parts = (deviceName ?? "").Split('.');
            if (parts.Length > 0 && parts[0].Length > 0)
            {
                ProductInformationBrand brand;
                // A brand code of no native brand is a private label's own code.
                HasPrivateLabel = !Brands.TryGetValue(parts[0], out brand);
                // On a miss, TryGetValue sets brand to the enum's default, so a private label's
                // Brand holds that default rather than any brand.
                Brand = brand;
            }
            if (parts.Length > 1 && Platforms.TryGetValue(parts[1], out var platform))
            {
                Platform = platform;
            }
            if (parts.Length > 2)
            {
                // Leaves both PricePoint and PricePointFamily untouched when the token does not
                // parse as a PricePointToken.
                ParsePricePoint(parts[2]);
            }
            if (parts.Length > 3)
            {
                ParseProduct(parts[3]);
            }
            // Extension letters follow as parts of their own; version numbers are not letters.
            ExtensionRefB = parts.Skip(4).Any(p => p.Length == 1 && Enum.TryParse(p, false, out ExtensionToken e) && e == ExtensionToken.B);
        }

        /// <summary>
        /// Holds the enum's default both for a private label and for a name whose first part is
        /// empty; HasPrivateLabel tells the two cases apart.
        /// </summary>
        public ProductInformationBrand Brand { get; }

        /// <summary>
        /// True only when the first part is non-empty and absent from the brand table.
        /// </summary>
        public bool HasPrivateLabel { get; }

        public ProductInformationPlatform Platform { get; }

        /// <summary>
        /// Stays at its default when the third part is missing or does not parse. It is None when a
        /// key account, tinnitus or pediatric token has a level letter that no table knows.
        /// </summary>
        public ProductInformationPricePoint PricePoint { get; private set; }

        /// <summary>
        /// Tells which table gave PricePoint. For example, "Pls" counts as Regular even though it
        /// starts with P, because the regular table is tried first.
        /// </summary>
        public ProductInformationPricePointFamily PricePointFamily { get; private set; }

        /// <summary>
        /// Folds PricePoint into Top, Plus, Basic, Budget or None. TopSegment and PlusSegment map
        /// one to one, and BasicSegment with its four Basic levels gives Basic.
        /// </summary>
        public ProductInformationPricePointShortForm PricePointShortForm
        {
            get
            {
                switch (PricePoint)
                {
                    case ProductInformationPricePoint.None:
                        return ProductInformationPricePointShortForm.None;
                    case ProductInformationPricePoint.TopSegment:
                        return ProductInformationPricePointShortForm.Top;
                    case ProductInformationPricePoint.PlusSegment:
                        return ProductInformationPricePointShortForm.Plus;
                    case ProductInformationPricePoint.BasicSegment:
                    case ProductInformationPricePoint.BasicTop:
                    case ProductInformationPricePoint.BasicPlus:
                    case ProductInformationPricePoint.BasicLow:
                    case ProductInformationPricePoint.BasicBudget:
                        return ProductInformationPricePointShortForm.Basic;
                    // Every other value gives Budget, which covers BudgetSegment and the Budget
                    // levels; any price point added to the enum later would also land here.
                    default:
                        return ProductInformationPricePointShortForm.Budget;
                }
            }
        }

        /// <summary>
        /// Set by the first name in FormFactors that prefixes the product code after the project;
        /// stays at its default if none matches.
        /// </summary>
        public ProductInformationFormFactor FormFactor { get; private set; }

        public ProductInformationBatterySize BatterySize { get; private set; }

        public ProductInformationMicrophoneConfiguration MicrophoneConfiguration { get; private set; }

        /// <summary>
        /// The letter B among the extension parts.
        /// </summary>
        public bool ExtensionRefB { get; }

        /// <summary>
        /// Tries three token families in a fixed order: the regular table, then the key account
        /// prefixes, then tinnitus or pediatric letters. A token that fails to parse, or that
        /// parses to None, sets nothing.
        /// </summary>
        private void ParsePricePoint(string token)
        {
            if (!Enum.TryParse(token, false, out PricePointToken pricePoint) || pricePoint == PricePointToken.None)
            {
                return;
            }
            // Regular is checked first because regular tokens such as Prm, Prp and Pls start with
            // P and would otherwise fall into the pediatric branch below.
            if (RegularPricePoints.TryGetValue(pricePoint, out var regular))
            {
                PricePoint = regular;
                PricePointFamily = ProductInformationPricePointFamily.Regular;
            }
            else if (token.StartsWith("PS") || token.StartsWith("S"))
            {
                // ST gives key account tinnitus, SP or PS gives key account pediatric, and any
                // other S token gives key account regular.
                PricePointFamily = token.StartsWith("ST") ? ProductInformationPricePointFamily.KeyAccountTinnitus
                    : token.StartsWith("SP") || token.StartsWith("PS") ? ProductInformationPricePointFamily.KeyAccountPediatric
                    : ProductInformationPricePointFamily.KeyAccountRegular;
                // Regular key account tokens carry the level in their second letter; the
                // two-letter prefixes push it to the third. For example, "SH" reads 'H' and gives
                // TopSegment, and "PSM" reads 'M' and gives PlusSegment.
                var level = PricePointFamily == ProductInformationPricePointFamily.KeyAccountRegular ? token[1] : token[2];
                // An unknown level letter still keeps the family that was just set, but leaves
                // PricePoint at None.
                PricePoint = KeyAccountLevels.TryGetValue(level, out var keyAccount) ? keyAccount : ProductInformationPricePoint.None;
            }
            else
            {
                // Any token reaching here is tinnitus if it starts with T and pediatric otherwise;
                // the leading P itself is not checked.
                PricePointFamily = token[0] == 'T' ? ProductInformationPricePointFamily.Tinnitus : ProductInformationPricePointFamily.Pediatric;
                // D is folded into S so that both segment letters hit the same key. For example,
                // "TDP" becomes "SP" and gives PlusSegment, while "PGB" stays "GB" and gives
                // BudgetBasic. Replace changes every D, not only the first.
                var segment = token.Substring(1).Replace('D', 'S');
                PricePoint = SegmentLevels.TryGetValue(segment, out var segmentLevel) ? segmentLevel : ProductInformationPricePoint.None;
            }
        }

        /// <summary>
        /// Consumes the product code from the left, cutting each match off the front: an optional
        /// two-letter project, a form factor, a battery size, then one microphone letter. A step
        /// that finds nothing leaves the rest uncut, so the later steps still try. With
        /// "BeBTE13DWHO", if Be and BTE are declared, the rest goes "BTE13DWHO", then "13DWHO",
        /// then "DWHO" (BAT13), and D gives Dual. The wireless and configuration letters are not
        /// read.
        /// </summary>
        private void ParseProduct(string product)
        {
            var rest = product;
            // The project is only stripped, never stored; the None check stops a prefix that
            // parses to None from consuming two characters.
            if (rest.Length >= 2 && Enum.TryParse(rest.Substring(0, 2), false, out ProjectToken project) && project != ProjectToken.None)
            {
                rest = rest.Substring(2);
            }
            // Longest names are tried first (see FormFactors), and the comparison is ordinal, so
            // case must match exactly.
            foreach (var formFactor in FormFactors)
            {
                if (rest.StartsWith(formFactor.ToString(), StringComparison.Ordinal))
                {
                    FormFactor = formFactor;
                    rest = rest.Substring(formFactor.ToString().Length);
                    // Only one form factor is read, so the remaining names are not tried against
                    // the shortened rest.
                    break;
                }
            }
            foreach (var battery in BatterySizes)
            {
                if (rest.StartsWith(battery.Key, StringComparison.Ordinal))
                {
                    BatterySize = battery.Value;
                    rest = rest.Substring(battery.Key.Length);
                    break;
                }
            }
            // Only the first remaining character is read; an empty rest leaves
            // MicrophoneConfiguration at its default.
            if (rest.Length > 0 && Enum.TryParse(rest.Substring(0, 1), false, out MicrophoneConfigurationToken microphones)
                && Microphones.TryGetValue(microphones, out var microphoneConfiguration))
            {
                MicrophoneConfiguration = microphoneConfiguration;
            }
        }
    }
}

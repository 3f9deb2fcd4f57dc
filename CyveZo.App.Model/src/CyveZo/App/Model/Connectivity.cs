/*
 * Plain settings object that HearingInstrumentCheckerBase compares a hearing instrument against:
 * supported platforms, brand, price points, private-label rules and service UUIDs. The list
 * properties start empty, so a check against a list that nothing assigned finds no match.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Model
{
    [Preserve(AllMembers = true)]
    public class Connectivity
    {
        public List<ProductInformationPlatform> ProductInformationPlatform { get; set; } = new List<ProductInformationPlatform>();
        /// <summary>
        /// The checker treats ProductInformationBrand.None here as accepting every brand.
        /// </summary>
        public ProductInformationBrand ProductInformationBrand { get; set; }
        public ProductInformationPricePointFamily ProductInformationPricePointFamily { get; set; }
        /// <summary>
        /// A None entry accepts every price point; otherwise the instrument's price point must be
        /// listed, with one Palpatine4 exception in the checker.
        /// </summary>
        public List<ProductInformationPricePoint> ProductInformationPricePoint { get; set; } = new List<ProductInformationPricePoint>();
        public bool IsPrivateLabelHIsSupported { get; set; }
        public bool IsNativeBrandHIsSupported { get; set; }
        /// <summary>
        /// Consulted only when IsPrivateLabelHIsSupported is false.
        /// </summary>
        public List<int> AllowedPrivateLabelId { get; set; } = new List<int>();
        public List<string> StandardFeaturesDisabled { get; set; } = new List<string>();
        public bool TSGVolumeDisabled { get; set; }
        public bool RSRDisabled { get; set; }
        public bool CloudDisabled { get; set; }
        public bool IsActiveVentSupported { get; set; }
        public List<Guid> ServiceUUID { get; set; } = new List<Guid>();
        public List<string> SuggestedAppSupportedHIs { get; set; } = new List<string>();
    }
}

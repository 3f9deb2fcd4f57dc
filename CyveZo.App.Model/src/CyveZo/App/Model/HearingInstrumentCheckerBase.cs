/*
 * Decides whether the hearing instrument in HearingInstrumentInfo is supported, and whether it may
 * use the sound enhancer or tinnitus manager, by comparing its product information with a
 * Connectivity object. By default that object comes from the static HearingInstrumentCheckerJSON
 * store, so the data must be loaded and HearingInstrumentInfo assigned before any check runs.
 * Overall support combines platform, brand, price point, private-label and model-number checks.
 * Each feature check adds a fixed platform list, and for the sound enhancer a price-point rule, to
 * the general platform and price-point checks. Sola instruments are excluded from both features.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    public class HearingInstrumentCheckerBase
    {
        public HearingInstrumentInfo HearingInstrumentInfo { get; set; }
        /// <summary>
        /// Virtual so a derived checker can supply other data; the base version reads the static
        /// store, which stays unset until something assigns it.
        /// </summary>
        protected virtual Connectivity HearingInstrumentCheckerData => HearingInstrumentCheckerJSON.HearingInstrumentCheckerData;

        /// <summary>
        /// Outside the OTC form factor, this is the only price point for which the sound enhancer
        /// is offered.
        /// </summary>
        private const ProductInformationPricePoint soundEnhancerPricePoint = ProductInformationPricePoint.TopSegment;

        public bool IsHearingInstrumentSupported()
        {
            // Evaluated before the && chain, so it runs even if an earlier check fails.
            // Private-label instruments go through the blanket flag or the ID list; all others use
            // the native-brand flag.
            bool subFunction = HearingInstrumentInfo.IsPrivateLabel() ? IsPrivateLabelHIsSupported() : IsNativeBrandHIsSupported();
            // All five must hold: an instrument on a listed platform and brand whose model number
            // ends in "-xa" is still rejected.
            return
            (
                IsPlatformSupported() &&
                IsBrandSupported() &&
                IsPricePointSupported() &&
                subFunction &&
                IsModelNumberValid()
            );
        }
        public bool IsPlatformSupported()
        {
            // An empty platform list rejects every instrument.
            return HearingInstrumentCheckerData.ProductInformationPlatform.Contains(HearingInstrumentInfo.ProductInfo.Platform);
        }
        public bool IsBrandSupported()
        {
            var brand = HearingInstrumentCheckerData.ProductInformationBrand;
            return brand == ProductInformationBrand.None || HearingInstrumentInfo.ProductInfo.Brand == brand;
        }
        public bool IsPricePointSupported()
        {
            var pricePoint = HearingInstrumentInfo.ProductInfo.PricePoint;
            var allowedPointPoints = HearingInstrumentCheckerData.ProductInformationPricePoint;

            // Allow all products regardless of pricepoint
            if (allowedPointPoints.Contains(ProductInformationPricePoint.None))
            {
                return true;
            }

            // A basic-segment Palpatine4 is decided only by its ExtensionRefB flag, whatever the
            // configured list holds. If the flag is false it is rejected even when BasicSegment is
            // listed.
            if (HearingInstrumentInfo.ProductInfo.Platform == ProductInformationPlatform.Palpatine4 &&
                pricePoint == ProductInformationPricePoint.BasicSegment)
            {
                return HearingInstrumentInfo.ProductInfo.ExtensionRefB;
            }

            return allowedPointPoints.Contains(pricePoint);

        }
        protected bool IsNativeBrandHIsSupported()
        {
            return HearingInstrumentCheckerData.IsNativeBrandHIsSupported;
        }
        protected bool IsPrivateLabelHIsSupported()
        {
            // The blanket flag admits every private label; otherwise the instrument's
            // PrivateLabelId must be in AllowedPrivateLabelId. A null list yields false.
            if (HearingInstrumentCheckerData.IsPrivateLabelHIsSupported)
            {
                return true;
            }
            return HearingInstrumentCheckerData?.AllowedPrivateLabelId?.Contains(HearingInstrumentInfo.PrivateLabelId) ?? false;
        }

        public bool IsSoundEnhancerSupported()
        {
            // Both the sound-enhancer price rule and the general price-point check must pass. An
            // OTC instrument skips only the first of them.
            return DefaultAdvancedFeaturesPlatformCheck() &&
                IsPlatformSupported() &&
                DefaultSoundEnhancerPricePointCheck() &&
                IsPricePointSupported() &&
                !IsSolaInstrument();
        }

        /// <summary>
        /// Same chain as the sound enhancer, without the feature-specific price-point rule.
        /// </summary>
        public bool IsTinnitusManagerSupported()
        {
            return DefaultAdvancedFeaturesPlatformCheck() &&
                IsPlatformSupported() &&
                IsPricePointSupported() &&
                !IsSolaInstrument();
        }

        /// <summary>
        /// Read only by DefaultTinnitusManagerPricePointCheck.
        /// </summary>
        [System.Obsolete("Until further notice from marketing")]
        private readonly List<ProductInformationPricePoint> TinitusPricePointList = new List<ProductInformationPricePoint>()
        {
            ProductInformationPricePoint.TopSegment,
            ProductInformationPricePoint.PlusSegment,
            ProductInformationPricePoint.BasicSegment,
            ProductInformationPricePoint.BasicTop,
            ProductInformationPricePoint.BasicPlus,
            ProductInformationPricePoint.BasicLow,
            ProductInformationPricePoint.BasicBudget
        };

        /// <summary>
        /// Platforms eligible for the sound enhancer and tinnitus manager; Palpatine4 is not among
        /// them.
        /// </summary>
        private readonly List<ProductInformationPlatform> AdvancedFeaturesPlatformList = new List<ProductInformationPlatform>()
        {
            ProductInformationPlatform.Palpatine5,
            ProductInformationPlatform.Palpatine6,
            ProductInformationPlatform.Dooku1,
            ProductInformationPlatform.Dooku2,
            ProductInformationPlatform.Dooku3
        };

        protected bool DefaultAdvancedFeaturesPlatformCheck()
        {
            // An instrument with a missing HIID or a blank identity string never gets advanced
            // features, whatever its platform.
            if (!HearingInstrumentInfo.SanityCheck())
            {
                return false; // We don't know what HI this is, or it's already invalid...
            }

            var platform = HearingInstrumentInfo.ProductInfo.Platform;
            return AdvancedFeaturesPlatformList.Contains(platform);
        }

        protected bool DefaultSoundEnhancerPricePointCheck()
        {
            var pricePoint = HearingInstrumentInfo.ProductInfo.PricePoint;
            var allowedPointPoints = HearingInstrumentCheckerData.ProductInformationPricePoint;

            // OTC always should be supported...
            if (HearingInstrumentInfo.ProductInfo.FormFactor == ProductInformationFormFactor.OTC)
            {
                return true;
            }
            else
            {
                // The configuration must list TopSegment and the instrument itself must be
                // TopSegment. A PlusSegment instrument fails even if TopSegment is configured.
                return allowedPointPoints.Contains(soundEnhancerPricePoint) &&
                    pricePoint == soundEnhancerPricePoint;
            }
        }

        public bool IsSolaInstrument()
        {
            // Sola means a Palpatine5 in the KeyAccountRegular price-point family whose model
            // number starts with "so" in any letter case, such as "SO-100". All other combinations
            // return false.
            if (HearingInstrumentInfo.ProductInfo.Platform == ProductInformationPlatform.Palpatine5)
            {
                if (HearingInstrumentInfo.ProductInfo.PricePointFamily == ProductInformationPricePointFamily.KeyAccountRegular)
                {
                    return HearingInstrumentInfo.ModelNumber.ToLower().StartsWith("so", StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        /// <summary>
        /// Default PricePoint Check. This will say which devices support TinnitusManager.
        /// Built on the latest specifications/documention.
        /// </summary>
        [System.Obsolete("Until further notice from marketing")]
        protected bool DefaultTinnitusManagerPricePointCheck()
        {
            // Membership in TinitusPricePointList only, with no reference to the loaded
            // configuration.
            var pricePoint = HearingInstrumentInfo.ProductInfo.PricePoint;
            return TinitusPricePointList.Contains(pricePoint);
        }

        public bool IsModelNumberValid()
        {
            bool IsValid = true;
            //On some HIs the modelNumber does not yet exists and will return null (We consider this as a VALID header state).
            if (!string.IsNullOrEmpty(HearingInstrumentInfo.ModelNumber))
            {
                // Only a non-empty model number can be invalid: "ABC-XA" and "abc-xa" are
                // rejected, while null, "" and "ABC-XB" pass.
                IsValid = !HearingInstrumentInfo.ModelNumber.EndsWith("-xa", StringComparison.OrdinalIgnoreCase);
            }
            return IsValid;
        }
    }
}

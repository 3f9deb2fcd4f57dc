using System.Linq;
using System.Reflection;
using Model;

namespace Resources
{
    /// <summary>
    /// Picks the sound enhancer feature list, embedded in the Resources assembly, that fits a
    /// product.
    /// </summary>
    public static class SEFeaturesResourceHelper
    {
        private const string Prefix = "Resources.sefeatures";

        /// <summary>
        /// "Resources.sefeatures.&lt;platform&gt;.json" when the assembly holds a list for the
        /// product's platform, else the list for all products, "Resources.sefeatures.json".
        /// </summary>
        public static string GetSEFeaturesResourceName(ProductInformation productInformation)
        {
            var names = typeof(Strings).GetTypeInfo().Assembly.GetManifestResourceNames();
            var platformName = productInformation == null ? null : $"{Prefix}.{productInformation.Platform}.json";
            return platformName != null && names.Contains(platformName) ? platformName : Prefix + ".json";
        }
    }
}

/*
 * Caches feature descriptors by feature name in a per-instance dictionary. Setting a name adds it
 * or overwrites an earlier entry. Clear empties the cache.
 */
using Common;
using System.Collections.Generic;

namespace Model
{
    public class AdvancedFeaturesCache
    {
        private Dictionary<string, FeatureDescriptor> featureDescriptorCache = new Dictionary<string, FeatureDescriptor>();

        public void Clear()
        {
            featureDescriptorCache.Clear();
        }

        public bool HasFeatureDescriptor(string featureName)
        {
            return featureDescriptorCache.ContainsKey(featureName);
        }

        /// <summary>
        /// An unknown name throws InvalidStateException rather than the dictionary's
        /// KeyNotFoundException, so callers check HasFeatureDescriptor first.
        /// </summary>
        public FeatureDescriptor GetFeatureDescriptor(string featureName)
        {
            if (HasFeatureDescriptor(featureName) == false)
                throw new InvalidStateException();

            return featureDescriptorCache[featureName];
        }

        public void SetFeatureDescriptor(string featureName, FeatureDescriptor featureDescriptor)
        {
            featureDescriptorCache[featureName] = featureDescriptor;
        }
    }
}

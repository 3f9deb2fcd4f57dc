/*
 * Holds one value for a set time, five minutes by default, and refetches it through a supplied
 * delegate when it is stale or still default.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Cloud
{
    
    internal class CloudTimeExpiredCache<T>
    {
        public T Value { get; set; }
        public DateTime Updated { get; set; }
        public TimeSpan ValidFor { get; set; }

        public delegate Task<T> CacheValueFetcher();

        public CloudTimeExpiredCache() : this(TimeSpan.FromMinutes(5))
        {
        }
        public CloudTimeExpiredCache(TimeSpan validFor)
        {
            ValidFor = validFor;
        }

        public async Task<T> CachedOrExecute(CacheValueFetcher call)
        {
            // A value equal to default(T) counts as empty, so a fetched null or zero refetches on
            // every call. With ValidFor five minutes, a value updated five or more minutes ago is
            // refetched.
            if (Object.Equals(Value, default(T)) || DateTime.Now.Subtract(Updated) >= ValidFor)
            {
                Value = await call();
                Updated = DateTime.Now;
            }
            return Value;
        }

    }
}

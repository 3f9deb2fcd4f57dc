/*
 * Holds one value for a time window. CachedOrExecute returns the stored value unless it still
 * equals default(T) or is at least ValidFor old, which is five minutes by default.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cloud
{
    internal class CloudTimeExpiredCache<T>
    {
        public T Value { get; set; }

        public DateTime Updated { get; set; }

        public TimeSpan ValidFor { get; set; }

        public CloudTimeExpiredCache() : this(TimeSpan.FromMinutes(5))
        { }

        public CloudTimeExpiredCache(TimeSpan validFor)
        {
            this.ValidFor = validFor;
        }
        public delegate Task<T> CacheValueFetcher();
        async public Task<T> CachedOrExecute(CacheValueFetcher call)
        {
            // A fetcher that yields default, such as null or 0, is called again on every request.
            if (EqualityComparer<T>.Default.Equals(this.Value, default(T)) || (System.DateTime.Now - this.Updated) >= this.ValidFor)
            {
                Value = await call();

                this.Updated = DateTime.Now;
            }
            return Value;
        }
    }
}

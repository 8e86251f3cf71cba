// Stand-in for ASP.NET Boilerplate's caching (Abp.Runtime.Caching), which NuGet does not serve here.
// Only the members this project calls, and an in-memory cache manager whose sliding expiry
// really expires.
using System;
using System.Collections.Concurrent;

namespace Abp.Runtime.Caching
{
    public interface ICacheManager
    {
        /// <summary>Gets the cache of that name, creating it on first use.</summary>
        ICache GetCache(string name);
    }

    public interface ICache
    {
        /// <summary>
        /// Returns the value stored under key; on a miss, stores and returns what the factory gives.
        /// </summary>
        object Get(string key, Func<string, object> factory);

        /// <summary>
        /// Stores the value. It expires once it has not been read for the sliding time (the
        /// cache's default when null).
        /// </summary>
        void Set(string key, object value, TimeSpan? slidingExpireTime = null);
    }

    public interface ITypedCache<TKey, TValue>
    {
        TValue Get(TKey key, Func<TKey, TValue> factory);

        void Set(TKey key, TValue value, TimeSpan? slidingExpireTime = null);
    }

    public static class CacheManagerExtensions
    {
        public static ITypedCache<TKey, TValue> GetCache<TKey, TValue>(this ICacheManager cacheManager, string name)
        {
            return new TypedCache<TKey, TValue>(cacheManager.GetCache(name));
        }
    }

    /// <summary>
    /// A typed view of a cache; keys are stored by their text.
    /// </summary>
    public class TypedCache<TKey, TValue> : ITypedCache<TKey, TValue>
    {
        private readonly ICache _cache;

        public TypedCache(ICache cache)
        {
            _cache = cache;
        }

        public TValue Get(TKey key, Func<TKey, TValue> factory)
        {
            return (TValue)_cache.Get(key.ToString(), k => factory(key));
        }

        public void Set(TKey key, TValue value, TimeSpan? slidingExpireTime = null)
        {
            _cache.Set(key.ToString(), value, slidingExpireTime);
        }
    }

    public class InMemoryCacheManager : ICacheManager
    {
        private readonly ConcurrentDictionary<string, ICache> _caches = new ConcurrentDictionary<string, ICache>();

        /// <summary>The clock the caches read; a caller may replace it.</summary>
        public Func<DateTime> Now { get; set; } = () => DateTime.UtcNow;

        private static readonly TimeSpan DefaultSlidingExpireTime = TimeSpan.FromHours(1);

        public ICache GetCache(string name)
        {
            return _caches.GetOrAdd(name, n => new InMemoryCache(this));
        }

        private class InMemoryCache : ICache
        {
            private readonly ConcurrentDictionary<string, Entry> _entries = new ConcurrentDictionary<string, Entry>();
            private readonly InMemoryCacheManager _manager;

            public InMemoryCache(InMemoryCacheManager manager)
            {
                _manager = manager;
            }

            public object Get(string key, Func<string, object> factory)
            {
                var now = _manager.Now();
                if (_entries.TryGetValue(key, out var entry) && now - entry.LastAccess < entry.Sliding)
                {
                    entry.LastAccess = now;
                    return entry.Value;
                }
                var value = factory(key);
                Set(key, value);
                return value;
            }

            public void Set(string key, object value, TimeSpan? slidingExpireTime = null)
            {
                _entries[key] = new Entry
                {
                    Value = value,
                    Sliding = slidingExpireTime ?? DefaultSlidingExpireTime,
                    LastAccess = _manager.Now()
                };
            }

            private class Entry
            {
                public object Value;
                public TimeSpan Sliding;
                public DateTime LastAccess;
            }
        }
    }
}

/*
 * Keeps byte arrays in one named cache from the injected cache manager, keyed by a token the
 * caller chooses. The two SetFile overloads differ only in expiry: a fixed one minute, or a
 * caller-given number of minutes. GetFile reads the same cache back and gives null for anything
 * that is not a byte array.
 */
using System;
using Abp.Dependency;
using Abp.Runtime.Caching;

namespace EldaRo.Storage
{
    /// <summary>
    /// 临时文件缓存管理
    /// </summary>
    public class TempFileCacheManager : ITempFileCacheManager, ITransientDependency
    {
        /// <summary>
        /// The one cache name all three methods use, so a write and a later read meet in the same
        /// cache.
        /// </summary>
        public const string TempFileCacheName = "TempFileCacheName";

        private readonly ICacheManager _cacheManager;

        public TempFileCacheManager(ICacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        /// <summary>
        /// Set
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="content">file</param>
        public void SetFile(string token, byte[] content)
        {
            // TimeSpan(days, hours, minutes, seconds), so entries expire after one minute.
            _cacheManager.GetCache(TempFileCacheName).Set(token, content,new TimeSpan(0,0,1,0));
        }

        /// <summary>
        /// Set
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="content">file</param>
        /// <param name="min">minute</param>
        public void SetFile(string token, byte[] content,int min)
        {
            // Splits min into days, hours and minutes; e.g. 1500 gives minute 0 and hour 25, then
            // day 1 and hour 1, so TimeSpan(1, 1, 0, 0) is 1500 minutes. A value under 60,
            // including a negative one, is passed through as minutes unchanged.
            int day = 0;
            int hour = 0;
            int minute = min;
            if (min >= 60)
            {
                minute = min % 60;
                hour = min / 60;
                if (hour >= 24)
                {
                    day = hour / 24;
                    hour %= 24;
                }
            }
            _cacheManager.GetCache(TempFileCacheName).Set(token, content, new TimeSpan(day, hour, minute, 0));
        }

        /// <summary>
        /// 获得存储文件
        /// </summary>
        /// <param name="token">Token</param>
        /// <returns></returns>
        public byte[] GetFile(string token)
        {

            // On a miss the factory returns the token string itself, which is not a byte array, so
            // the as-cast turns it into null.
            return _cacheManager.GetCache(TempFileCacheName).Get(token, ep => ep) as byte[];
        }

    }
}

using Abp.Dependency;
using Abp.Runtime.Caching;
using EldaRo.Authorization.Base.Roles;
using EldaRo.Authorization.Base.Users;

namespace EldaRo.Runtime.Caching
{
    /// <summary>
    /// Registered as a singleton, and only holds the ICacheManager passed to its constructor.
    /// </summary>
    public class CalrivexCacheManager : ICalrivexCacheManager, ISingletonDependency
    {
        public CalrivexCacheManager(ICacheManager cache) {
            Cache = cache;
        }
        public ICacheManager Cache { get; set; }
    }

    /// <summary>
    /// Extension methods for ICacheManager.
    /// Defines some common types of cache.
    /// </summary>
    public static class CalrivexCacheManagerExtensions
    {
        /// <summary>
        /// 取得用戶權限緩存配置。
        /// </summary>
        /// <param name="cacheManager">`cacheManager`是ICacheManager類的一個實例，用於獲取緩存配置。</param>
        /// <returns>返回了用戶權限的緩存配置。</returns>
        public static ITypedCache<string, UserPermissionCacheItem> GetUserPermissionCache(this ICacheManager cacheManager)
        {
            // The cache name is what lets readers and writers share entries. Renaming it makes
            // every caller start from an empty cache.
            return cacheManager.GetCache<string, UserPermissionCacheItem>("EldaRoUserPermissions");
        }

        /// <summary>
        /// Gets the role permission cache.
        /// role permission : 角色權限。
        /// Gets the role permission cache.
        /// GetRolePermissionCache : 獲取角色權限緩存。
        /// 取得角色權限緩存。
        /// </summary>
        /// <param name="cacheManager">`cacheManager`是ICacheManager類的一個實例，用於管理緩存。</param>
        /// <returns>返回角色權限緩存項的类型为ITypedCache"string," RolePermissionCacheItem. </returns>
        public static ITypedCache<string, RolePermissionCacheItem> GetRolePermissionCache(this ICacheManager cacheManager)
        {
            // The same rule applies: all callers of this method share entries under this one name.
            return cacheManager.GetCache<string, RolePermissionCacheItem>("EldaRoRolePermissions");
        }

        /// <summary>
        /// 取得類型為T的緩存，並返回該緩存。
        /// </summary>
        /// <param name="cacheManager">cacheManager 是 ICacheManager 類型的實例，用於管理緩存。</param>
        /// <param name="cacheName">緩存名稱指定要獲取的緩存的名稱。</param>
        /// <returns>返回類型為T的緩存類型ITypedCache&lt;string, T&gt;的緩存。</returns>
        public static ITypedCache<string, T> GetCache<T>(this ICacheManager cacheManager, string cacheName)
        {
            // Calls the two-type-argument overload, so this method does not call itself. Keys are
            // always strings.
            return cacheManager.GetCache<string, T>(cacheName);
        }
    }


    /// <summary>
    /// Holds no cache manager, so Cache stays null unless it is assigned.
    /// </summary>
    public sealed class NullCalrivexCacheManager : ICalrivexCacheManager
    {
        public ICacheManager Cache { get; set; }
        public static NullCalrivexCacheManager Instance { get; } = new NullCalrivexCacheManager();
        public NullCalrivexCacheManager()
        {
        }
    }
}

/*
 * Exposes an ABP ICacheManager through a settable Cache property.
 */
using Abp;
using Abp.Collections.Extensions;
using Abp.Extensions;
using Abp.Runtime.Caching;

namespace EldaRo.Runtime.Caching
{
    public interface ICalrivexCacheManager
    {
        ICacheManager Cache { get; set; }
    }
}

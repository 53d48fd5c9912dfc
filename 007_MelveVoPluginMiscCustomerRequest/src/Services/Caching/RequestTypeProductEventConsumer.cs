/*
 * Clears cached data whenever a request type product link changes, dropping product entries and
 * the cached list of every request type.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services.Caching;

/// <summary>
/// Provides cache event consumer for request type product
/// </summary>
public class RequestTypeProductEventConsumer : CacheEventConsumer<RequestTypeProduct>
{
    protected override async Task ClearCacheAsync(RequestTypeProduct entity)
    {
        await RemoveByPrefixAsync(ModelCacheEventConsumer.Products_CachePattern);
        // Used as a prefix, this Key removes the exact entry and any key that extends it.
        await RemoveByPrefixAsync(ModelCacheEventConsumer.CustomerRequests_AllRequestTypeCached_CacheKey.Key);
    }
}

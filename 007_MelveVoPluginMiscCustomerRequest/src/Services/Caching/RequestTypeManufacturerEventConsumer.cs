/*
 * Clears cached data whenever a request type manufacturer link changes, dropping manufacturer
 * entries and the cached list of every request type.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services.Caching;

/// <summary>
/// Provides cache event consumer for request type manufacturer
/// </summary>
public class RequestTypeManufacturerEventConsumer : CacheEventConsumer<RequestTypeManufacturer>
{
    protected override async Task ClearCacheAsync(RequestTypeManufacturer entity)
    {
        await RemoveByPrefixAsync(ModelCacheEventConsumer.Manufacturers_CachePattern);
        // The Key is used as a prefix, so it removes the exact entry and any key extending it.
        await RemoveByPrefixAsync(ModelCacheEventConsumer.CustomerRequests_AllRequestTypeCached_CacheKey.Key);
    }
}

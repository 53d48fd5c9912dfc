/*
 * Clears cached data whenever a request type category changes, dropping all category entries and
 * the cached list of every request type.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services.Caching;

/// <summary>
/// Provides cache event consumer for request type category
/// </summary>
public class RequestTypeCategoryEventConsumer : CacheEventConsumer<RequestTypeCategory>
{
    protected override async Task ClearCacheAsync(RequestTypeCategory entity)
    {
        await RemoveByPrefixAsync(ModelCacheEventConsumer.Categories_CachePattern);
        // Passing the key's Key as a prefix removes that entry plus any key that starts with it.
        await RemoveByPrefixAsync(ModelCacheEventConsumer.CustomerRequests_AllRequestTypeCached_CacheKey.Key);
    }
}

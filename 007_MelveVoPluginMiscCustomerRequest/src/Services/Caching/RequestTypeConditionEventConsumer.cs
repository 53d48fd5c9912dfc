/*
 * Clears cached data whenever a request type condition changes, dropping all condition entries and
 * the cached list of every request type.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services.Caching;

/// <summary>
/// Provides cache event consumer for request type condition
/// </summary>
public class RequestTypeConditionEventConsumer : CacheEventConsumer<RequestTypeCondition>
{
    protected override async Task ClearCacheAsync(RequestTypeCondition entity)
    {
        await RemoveByPrefixAsync(ModelCacheEventConsumer.Conditions_CachePattern);
        // Using the Key as a prefix removes the exact entry and any longer key sharing it.
        await RemoveByPrefixAsync(ModelCacheEventConsumer.CustomerRequests_AllRequestTypeCached_CacheKey.Key);
    }
}

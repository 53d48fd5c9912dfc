/*
 * Clears cached data whenever a request type changes, removing every entry under the customer
 * requests prefix and all widget model entries.
 */
using MelveVo.Plugin.Misc.CustomerRequests.Domain;
using MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache;
using Nop.Services.Caching;
using Nop.Web.Framework.Models.Cms;

namespace MelveVo.Plugin.Misc.CustomerRequests.Services.Caching;

/// <summary>
/// Provides cache event consumer for request type
/// </summary>
public class RequestTypeEventConsumer : CacheEventConsumer<RequestType>
{
    protected override async Task ClearCacheAsync(RequestType entity)
    {
        await RemoveByPrefixAsync(ModelCacheEventConsumer.CustomerRequests_Pattern_PrefixCacheKey);
        // Removes every entry under the framework's widget prefix, not only keys this plugin
        // created.
        await RemoveByPrefixAsync(WidgetModelDefaults.WidgetPrefixCacheKey);
    }
}

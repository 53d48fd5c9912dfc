/*
 * Drops every cached entry under the campaign product prefix whenever the base consumer reports a
 * change to a campaign product entity.
 */
using Nop.Services.Caching;
using Nop.Core.Caching;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services.Caching;
public class SmartCampaignProductCacheEventConsumer : CacheEventConsumer<SmartCampaignProduct>
{
    protected override async Task ClearCacheAsync(SmartCampaignProduct entity)
    {
        await RemoveByPrefixAsync(SmartCampaignProductCacheKeys.GetAllSmartCampaignProductAsyncPrefix);
    }
}

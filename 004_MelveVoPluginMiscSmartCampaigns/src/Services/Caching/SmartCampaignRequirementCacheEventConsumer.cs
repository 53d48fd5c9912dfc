/*
 * Drops every cached entry under the campaign requirement prefix whenever the base consumer
 * reports a change to a campaign requirement entity.
 */
using Nop.Services.Caching;
using Nop.Core.Caching;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services.Caching;
public class SmartCampaignRequirementCacheEventConsumer : CacheEventConsumer<SmartCampaignRequirement>
{
    protected override async Task ClearCacheAsync(SmartCampaignRequirement entity)
    {
        await RemoveByPrefixAsync(SmartCampaignRequirementCacheKeys.GetAllSmartCampaignRequirementAsyncPrefix);
    }
}

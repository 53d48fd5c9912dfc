/*
 * Clears cached smart campaign data when a campaign entity changes, and holds the key prefixes for
 * the campaign, product and requirement caches.
 */
using Nop.Services.Caching;
using Nop.Core.Caching;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services.Caching;
public class SmartCampaignCacheEventConsumer : CacheEventConsumer<SmartCampaign>
{
    protected override async Task ClearCacheAsync(SmartCampaign entity)
    {
        // The campaign prefix is the leading part of the product and requirement prefixes, so this
        // also drops those cached entries.
        await RemoveByPrefixAsync(SmartCampaignCacheKeys.GetAllSmartCampaignAsyncPrefix);
    }
}

public static class SmartCampaignCacheKeys
{
    public const string GetAllSmartCampaignAsyncPrefix = "Fox.SmartCampaign.";
}

public static class SmartCampaignProductCacheKeys
{
    public const string GetAllSmartCampaignProductAsyncPrefix = "Fox.SmartCampaign.Products.";
}

public static class SmartCampaignRequirementCacheKeys
{
    public const string GetAllSmartCampaignRequirementAsyncPrefix = "Fox.SmartCampaign.Requirements.";
}

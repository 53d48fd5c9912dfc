using Nop.Services.Caching;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Services.Caching;

/// <summary>
/// Represents a sticker category cache event consumer
/// </summary>
public class StickerCategoryEventConsumer : CacheEventConsumer<StickerCategory>
{
    protected override async Task ClearCacheAsync(StickerCategory entity)
    {
        //sticker categories
        await RemoveByPrefixAsync(StickerModelCacheDefaults.StickerCategoryPrefix);
    }
}

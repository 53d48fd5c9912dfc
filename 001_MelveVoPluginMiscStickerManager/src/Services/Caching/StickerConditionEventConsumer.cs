using Nop.Services.Caching;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Services.Caching;

/// <summary>
/// Represents a sticker condition cache event consumer
/// </summary>
public class StickerConditionEventConsumer : CacheEventConsumer<StickerCondition>
{
    protected override async Task ClearCacheAsync(StickerCondition entity)
    {
        //sticker conditions
        await RemoveByPrefixAsync(StickerModelCacheDefaults.StickerConditionPrefix);
    }
}

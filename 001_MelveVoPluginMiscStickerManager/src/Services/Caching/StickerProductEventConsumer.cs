using Nop.Services.Caching;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Services.Caching;

/// <summary>
/// Represents a sticker product cache event consumer
/// </summary>
public class StickerProductEventConsumer : CacheEventConsumer<StickerProduct>
{
    protected override async Task ClearCacheAsync(StickerProduct entity)
    {
        //sticker products
        await RemoveByPrefixAsync(StickerModelCacheDefaults.StickerProductPrefix);
    }
}

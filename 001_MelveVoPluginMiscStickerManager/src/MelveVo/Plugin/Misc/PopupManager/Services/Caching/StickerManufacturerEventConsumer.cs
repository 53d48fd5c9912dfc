using Nop.Services.Caching;

namespace MelveVo.Plugin.Misc.PopupManager.Services.Caching;

/// <summary>
/// Represents the manuafcturer event consumer (used for caching)
/// </summary>
public class StickerManufacturerEventConsumer : CacheEventConsumer<StickerManager.Domain.StickerManufacturer>
{
    /// <summary>
    /// Clear cache data
    /// </summary>
    /// <param name="entity">Entity</param>
    protected override async Task ClearCacheAsync(StickerManager.Domain.StickerManufacturer entity)
    {
        await RemoveByPrefixAsync(StickerManager.Services.Caching.StickerModelCacheDefaults.StickerManufacturerPrefix);
    }
}

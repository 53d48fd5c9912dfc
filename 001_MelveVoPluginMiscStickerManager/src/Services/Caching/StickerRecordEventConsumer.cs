using Nop.Services.Caching;
using Nop.Web.Framework.Models.Cms;
using MelveVo.Plugin.Misc.StickerManager.Domain;

namespace MelveVo.Plugin.Misc.StickerManager.Services.Caching;

/// <summary>
/// Represents a sticker record cache event consumer
/// </summary>
public class StickerRecordEventConsumer : CacheEventConsumer<StickerRecord>
{
    protected override async Task ClearCacheAsync(StickerRecord entity)
    {
        //sticker records
        await RemoveByPrefixAsync(StickerModelCacheDefaults.StickerRecordPrefix);

        //widget
        await RemoveByPrefixAsync(WidgetModelDefaults.WidgetPrefixCacheKey);
    }
}

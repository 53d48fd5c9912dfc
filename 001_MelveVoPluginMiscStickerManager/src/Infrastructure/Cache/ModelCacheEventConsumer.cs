/*
 * Defines the cache keys for sticker lookups. Each key pairs a key pattern with one or more cache
 * prefixes from StickerModelCacheDefaults, and once, with nopCommerce's widget prefix. A key
 * listing several prefixes, such as the per-product sticker page key, is reached by removal
 * through any of them. Every property builds a new CacheKey on each read.
 */
using MelveVo.Plugin.Misc.StickerManager.Services.Caching;
using Nop.Core.Caching;
using Nop.Web.Framework.Models.Cms;

namespace MelveVo.Plugin.Misc.StickerManager.Infrastructure.Cache
{
    /// <summary>
    /// The cache keys; the consumers in Services/Caching clear them by their prefixes
    /// </summary>
    public static class ModelCacheEventConsumer
    {
        /// <summary>
        /// Has no placeholder, and it also carries the widget prefix, so clearing widget models by
        /// prefix drops it along with the sticker record prefix.
        /// </summary>
        public static CacheKey Stickers_Widget_CacheKey => new("Nop.Stickermanager.stickers.widgetzones", WidgetModelDefaults.WidgetPrefixCacheKey, StickerModelCacheDefaults.StickerRecordPrefix);

        /// <remarks>{0} : system name</remarks>
        public static CacheKey Stickers_By_SystemName_CacheKey => new("Nop.Stickermanager.stickers.bysystemname:{0}", StickerModelCacheDefaults.StickerRecordPrefix);

        /// <remarks>{0} : sticker id</remarks>
        public static CacheKey Stickers_Conditions_By_StickerId_CacheKey => new("Nop.Stickermanager.stickers.conditions:{0}", StickerModelCacheDefaults.StickerConditionPrefix, StickerModelCacheDefaults.StickerRecordPrefix);

        /// <remarks>{0} : sticker id</remarks>
        public static CacheKey Sticker_Big_Picture_By_Id_CacheKey => new("Nop.Stickermanager.stickers.bigpicture:{0}", StickerModelCacheDefaults.StickerRecordPrefix);
        /// <summary>
        /// {0} : sticker id, used the same way as the big picture key and also cleared only through
        /// the sticker record prefix.
        /// </summary>
        public static CacheKey Sticker_Small_Picture_By_Id_CacheKey => new("Nop.Stickermanager.stickers.smallpicture:{0}", StickerModelCacheDefaults.StickerRecordPrefix);

        /// <remarks>{0} : product id, {1} : customer roles, {2} : store id, {3} : language id</remarks>
        public static CacheKey Sticker_Page_CacheKey => new("Nop.Stickermanager.stickers.getproductstickers:{0}-{1}-{2}-{3}",
            StickerModelCacheDefaults.StickerRecordPrefix, StickerModelCacheDefaults.StickerProductPrefix, StickerModelCacheDefaults.StickerCategoryPrefix,
            StickerModelCacheDefaults.StickerManufacturerPrefix, StickerModelCacheDefaults.StickerConditionPrefix);

        /// <remarks>{0} : customer roles, {1} : store id, {2} : language id</remarks>
        public static CacheKey Sticker_TopMenu_CacheKey => new("Nop.Stickermanager.stickers.topmenu:{0}-{1}-{2}", StickerModelCacheDefaults.StickerRecordPrefix);
    }
}

using MelveVo.Plugin.Misc.Stickers.Infrastructure.Cache;
using MelveVo.Plugin.Misc.Stickers.Logger;

namespace MelveVo.Plugin.Misc.Stickers
{
    /// <summary>
    /// Names, cache keys and text tokens of the public sticker widget
    /// </summary>
    public static class StickerDefaults
    {
        public static string ViewComponentName => "Stickers";

        /// <remarks>{0} : sticker record id</remarks>
        public static string PictureBigUrlSource => ModelCacheEventConsumer.STICKER_BIG_PICTURE_BY_ID_KEY;

        /// <remarks>{0} : sticker record id</remarks>
        public static string PictureSmallUrlSource => ModelCacheEventConsumer.STICKER_SMALL_PICTURE_BY_ID_KEY;

        /// <remarks>{0} : product id, {1} : customer role ids, {2} : store id, {3} : language id</remarks>
        public static string StickerStickerProductKey => ModelCacheEventConsumer.STICKER_PAGE;

        /// <summary>Replaced in a sticker's text by the discount percentage</summary>
        public static string TextMessagePercent => "%discount%";

        /// <summary>Replaced in a sticker's text by the stock quantity</summary>
        public static string TextMessageQuantity => "%stock%";

        public static string DiscountPercent => "-{0}%";
    }

    public static class ConstPublicViewWidgetZone
    {
        public static string CartPublicViewWidgetZone => "order_summary_content_before";
    }

    public static class ZENDATRAHelper
    {
        public static string Banner => PluginLog.SystemName;
    }

    public static class DormeFenDefaults
    {
        public static string PluginSystemName => PluginLog.SystemName;
    }
}

/*
 * Holds cache key formats for sticker data and resolved theme paths, with placeholders filled by
 * string.Format; THEMES_PATH matches the format of the keys built in ResolveViewPathHelper.
 */
namespace MelveVo.Plugin.Misc.Stickers.Infrastructure.Cache
{
    public class ModelCacheEventConsumer
    {
        public const string STICKER_BIG_PICTURE_BY_ID_KEY = "MelveVo.Stickers.Picture.Big.id-{0}";
        public const string STICKER_PAGE = "MelveVo.Stickers.ProductId.{0}.Page.{1}-{2}-{3}";
        public const string STICKER_SMALL_PICTURE_BY_ID_KEY = "MelveVo.Stickers.Picture.Small.id-{0}";
        public const string STICKERS_BYPRODUCTID_KEY = "MelveVo.Stickers.ProductId.{0}.";
        /// <summary>
        /// Every sticker key listed here begins with this text, so it can serve as a common prefix.
        /// </summary>
        public const string STICKERS_KEY = "MelveVo.Stickers.";
        public const string THEMES_PATH = "MelveVo.Themes_Path-{0}-{1}";
    }
}

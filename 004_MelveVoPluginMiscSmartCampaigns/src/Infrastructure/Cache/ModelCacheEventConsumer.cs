using Nop.Core.Caching;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Infrastructure.Cache
{
    public class ModelCacheEventConsumer
    {
        /// <summary>
        /// Key for themes path
        /// </summary>
        /// <remarks>
        /// {0} : theme name
        /// {1} : file name
        /// </remarks>
        public static CacheKey THEMES_PATH_CacheKey => new CacheKey("Fox.SmartCampaign.ThemesPath.{0}-{1}");
        /// <summary>
        /// Key for caching
        /// </summary>
        public static CacheKey SmartCampaign_CacheKey => new CacheKey("Fox.SmartCampaign.{0}");
        public static CacheKey SmartCampaign_Requirements_CacheKey => new CacheKey("Fox.SmartCampaign.Requirements.{0}");
        public static CacheKey SmartCampaign_Products_CacheKey => new CacheKey("Fox.SmartCampaign.Products.{0}");

        public const string SmartCampaign_Pattern_PrefixCacheKey = "MelveVo.SmartCampaign.";
    }
}

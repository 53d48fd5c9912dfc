/*
 * Defines the cache keys for customer request data. Each key is a template whose {0}-style
 * placeholders are filled with arguments when it is used, and most keys carry prefixes so a whole
 * group of entries can be cleared by prefix. Each key property builds a new CacheKey on every
 * read.
 */
using Nop.Core.Caching;
using Nop.Web.Infrastructure.Cache;

namespace MelveVo.Plugin.Misc.CustomerRequests.Infrastructure.Cache
{
    public partial class ModelCacheEventConsumer
    {
        #region CustomerRequests version

        /// <summary>
        /// Prefix
        /// </summary>
        public const string CustomerRequests_Pattern_PrefixCacheKey = "MelveVo.CustomerRequests.";


        /// <summary>
        /// Each pattern is its key template without the -{0} suffix, so clearing by it removes
        /// every entry of that kind whatever the argument, e.g. both conditions-5 and conditions-7.
        /// </summary>
        public const string Conditions_CachePattern = "MelveVo.CustomerRequests.conditions";
        public const string Manufacturers_CachePattern = "MelveVo.CustomerRequests.manufacturers";
        public const string Categories_CachePattern = "MelveVo.CustomerRequests.categories";
        public const string Products_CachePattern = "MelveVo.CustomerRequests.products";

        /// <summary>
        /// Has no prefix, so none of the patterns here clear it; the caller fills both
        /// placeholders.
        /// </summary>
        public static CacheKey THEMES_PATH_CacheKey => new CacheKey("MelveVo.CustomerRequests.theme.path-{0}-{1}");

        /// <summary>
        /// Key for all of request types
        /// </summary>
        public static CacheKey CustomerRequests_AllRequestTypeCached_CacheKey => new CacheKey("MelveVo.CustomerRequests.allrequesttype", CustomerRequests_Pattern_PrefixCacheKey);

        public static CacheKey CustomerRequests_Conditions_CacheKey => new CacheKey("MelveVo.CustomerRequests.conditions-{0}", Conditions_CachePattern);

        public static CacheKey CustomerRequests_Manufacturers_CacheKey => new CacheKey("MelveVo.CustomerRequests.manufacturers-{0}",Manufacturers_CachePattern);

        public static CacheKey CustomerRequests_Categories_CacheKey => new CacheKey("MelveVo.CustomerRequests.categories-{0}", Categories_CachePattern);

        public static CacheKey CustomerRequests_Products_CacheKey => new CacheKey("MelveVo.CustomerRequests.products-{0}", Products_CachePattern);

        /// <summary>
        /// Carries nopCommerce's product details pictures prefixes, so this entry is dropped
        /// whenever those product picture entries are cleared.
        /// </summary>
        public static CacheKey ProductCustomerRequestsPicturesModelKey => new CacheKey("MelveVo.CustomerRequests.product-customerrequests-picture-{0}-{1}-{2}-{3}-{4}", NopModelCacheDefaults.ProductDetailsPicturesPrefixCacheKey, NopModelCacheDefaults.ProductDetailsPicturesPrefixCacheKeyById);

        #endregion
    }
}

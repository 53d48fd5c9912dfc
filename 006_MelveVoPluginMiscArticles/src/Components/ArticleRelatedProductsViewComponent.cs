/*
 * Renders the product overview list for the products linked to an article. It gets the related
 * products from the article service and keeps only those that pass the ACL check, the
 * store-mapping check and the availability check. The product model factory then builds the
 * overview models for the theme's ArticleRelatedProducts view. Returns empty content when the
 * article id is 0, the plugin is disabled or no product is left after filtering.
 */
using MelveVo.Plugin.Misc.Articles.Helpers;
using MelveVo.Plugin.Misc.Articles.Logger;
using MelveVo.Plugin.Misc.Articles.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Catalog;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Factories;
using Nop.Web.Framework.Components;
using System.Linq;

namespace MelveVo.Plugin.Misc.Articles.Components
{
    /// <summary>
    /// Registered as "ArticleRelatedProducts"; the only input is the article id.
    /// </summary>
    [ViewComponent(Name = "ArticleRelatedProducts")]
    public class ArticleRelatedProductsViewComponent : NopViewComponent
    {
        #region Fields
        private readonly IProductModelFactory _productModelFactory;
        private readonly IProductService _productService;
        private readonly IArticleService _articleService;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly ArticlesSettings _articlesSettings;
        private readonly AllaVex _logger;
        //************************[Debug]
        private bool _debug;
        #endregion

        #region Constructor
        public ArticleRelatedProductsViewComponent(IProductModelFactory productModelFactory,
            IProductService productService,
            IArticleService articleService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            ArticlesSettings articleSettings)
        {
            _productModelFactory = productModelFactory;
            _productService = productService;
            _articleService = articleService;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _articlesSettings = articleSettings;
            // Debug state is fixed at construction, as in the other article components.
            _debug = _articlesSettings.showDebugInfo;
            _logger = new AllaVex(_debug);
        }
        #endregion
        #region Logging
        private void LoggingMessage(string message)
        {
            if (_debug)
            {
                _logger.LogMessage(message);
            }
        }
        #endregion
        #region Invoke
        public IViewComponentResult Invoke(int articleId)
        {
            // Id 0 is rejected before the settings check, so no service call is made.
            if (articleId == 0)
                return Content("");

            if(!_articlesSettings.Enabled)
                return Content("");

            var relatedProducts = _articleService.GetRelatedProductsByArticleId(articleId);
            // Permission filters run before the availability check, and each filter materializes
            // the list again.
            relatedProducts = relatedProducts.Where(p => _aclService.Authorize(p) && _storeMappingService.Authorize(p)).ToList();
            relatedProducts = relatedProducts.Where(p => _productService.ProductIsAvailable(p)).ToList();

            // Empty content lets the page leave out the block entirely when nothing is visible to
            // the customer.
            if (!relatedProducts.Any())
                return Content("");

            var model = _productModelFactory.PrepareProductOverviewModels(relatedProducts).ToList();

            return View(ResolveViewPathHelper.GetThemesPath("Default/ArticleRelatedProducts"), model);
        }
        #endregion
    }
}

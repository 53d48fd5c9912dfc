/*
 * Renders product sticker blocks into widget zones. InvokeAsync takes the product id and price
 * from the zone's additional data, which may be a product details model or a product overview
 * model. It asks the factory for that product's block model and, for grouped products, adds a
 * block for each associated product that has a small block. It returns empty content whenever
 * there is nothing to show. Before rendering the theme-resolved view, it marks the model as a post
 * when the request is a POST or carries an HX-Request header.
 */
using MelveVo.Plugin.Misc.StickerManager.Factories;
using MelveVo.Plugin.Misc.StickerManager.Helpers;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;
using System.Text;

namespace MelveVo.Plugin.Misc.StickerManager.Components
{
    /// <summary>
    /// Represents the Sticker Manager view component
    /// </summary>
    [ViewComponent(Name = "StickerManager")]
    public class StickerManagerViewComponent : NopViewComponent
    {
        #region Fields

        private readonly IStickerBlockModelFactory _stickerBlockModelFactory;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly StickerManagerSettings _settings;
        private readonly AllaVex _logger;
        private bool _showDebugInfo;

        #endregion

        #region Ctor

        public StickerManagerViewComponent(
            IStickerBlockModelFactory stickerBlockModelFactory, 
            IHttpContextAccessor httpContextAccessor,
            StickerManagerSettings settings)
        {
            _stickerBlockModelFactory = stickerBlockModelFactory;
            _httpContextAccessor = httpContextAccessor;
            _settings = settings;
            // Read once from settings; both the guarded log calls and the logger itself use this
            // value.
            _showDebugInfo = _settings.showDebugInfo;
            _logger = new AllaVex(_showDebugInfo);
        }

        #endregion

        #region Private Methods

        private async Task DebugLogMessageAsync(string message)
        {
            if (_showDebugInfo)
                await _logger.LogMessageAsync(message);
        }

        #endregion

        #region Methods

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return Content("");
            }
            
            // This zone is handled before the null check on additionalData, so it renders the
            // older view without a model even when no data is passed.
            if (widgetZone.Equals("productdetails_pictures_top", StringComparison.InvariantCultureIgnoreCase))
            {
                var viewPath = await ResolveViewPathHelper.GetThemesPathAsync("StickersPictureViewOld.cshtml");
                return View(viewPath);
            }
            
            // Zero is the "no product" marker that later stops rendering.
            int productId = 0;
            decimal productPrice = 0;
            List<ProductDetailsModel> associatedProducts = new();

            if (additionalData == null)
            {
                return Content("");
            }

            try
            {
                // Any other data type leaves productId at zero, which ends the call with empty
                // content.
                if (additionalData is ProductDetailsModel productDetails)
                {
                    productId = productDetails.Id;
                    // A missing price object gives a price of 0 instead of failing.
                    productPrice = productDetails.ProductPrice?.PriceValue ?? 0;
                    
                    // Associated products are collected only for grouped products; simple products
                    // keep an empty list.
                    if (productDetails.ProductType == ProductType.GroupedProduct)
                    {
                        associatedProducts = productDetails.AssociatedProducts.ToList();
                    }
                }
                else if (additionalData is ProductOverviewModel productOverview)
                {
                    productId = productOverview.Id;
                    productPrice = productOverview.ProductPrice?.PriceValue ?? 0;
                }
            }
            catch 
            {
                // Any exception while reading the data resets the id, so the widget renders
                // nothing instead of throwing.
                productId = 0;
            }

            if (_showDebugInfo)
                await DebugLogMessageAsync($"INVOKE: Zone Name = [{widgetZone}], Product Id = [{productId}]");

            if (productId == 0)
            {
                return Content("");
            }

            // The main product's model is built first and becomes the container for the variant
            // blocks.
            var model = await _stickerBlockModelFactory.PrepareStickerBlockModelAsync(productId, productPrice);
            
            if (associatedProducts.Any())
            {
                foreach (var item in associatedProducts)
                {
                    var variantModel = await _stickerBlockModelFactory.PrepareStickerBlockModelAsync(item.Id, item.ProductPrice?.PriceValue ?? 0);
                    // Associated products whose small block is blank are skipped, so only visible
                    // variant stickers are added.
                    if (!string.IsNullOrWhiteSpace(variantModel.DivSmallBlock))
                    {
                        model.ProductVariantStickerBlocks.Add(variantModel);
                    }
                }
            }

            // Rendering goes ahead if either the main product or at least one variant has a small
            // block. For example, a grouped product with no stickers of its own but two stickered
            // variants still renders.
            if (string.IsNullOrWhiteSpace(model.DivSmallBlock) && !model.ProductVariantStickerBlocks.Any())
            {
                if (_showDebugInfo)
                    await DebugLogMessageAsync($"Sticker Blocks empty for product {productId}");
                return Content("");
            }

            // The null-forgiving operator assumes the component always runs inside an HTTP
            // request.
            model.IsPost = _httpContextAccessor.HttpContext!.Request.Method.Equals("post", StringComparison.InvariantCultureIgnoreCase);
            // The header value is converted to a string and must be exactly "true". A missing
            // header converts to null and leaves IsPost false.
            if (!model.IsPost && (string?)_httpContextAccessor.HttpContext!.Request.Headers["HX-Request"] == "true")
            {
                model.IsPost = true;
            }

            // All parts are gathered into one multi-line message so a single log entry describes
            // the whole render.
            if (_showDebugInfo)
            {
                var sb = new StringBuilder();
                sb.AppendLine($"RENDER PRODUCT Id = [{productId}] IsPost = [{model.IsPost}]");
                
                if (!string.IsNullOrWhiteSpace(model.DivSmallBlock))
                    sb.AppendLine($"SmallBlock: {model.DivSmallBlock}");
                
                if (!string.IsNullOrWhiteSpace(model.DivBigBlock))
                    sb.AppendLine($"BigBlock: {model.DivBigBlock}");

                if (model.ProductVariantStickerBlocks.Any())
                {
                    sb.AppendLine($"Variants ({model.ProductVariantStickerBlocks.Count()}):");
                    foreach (var item in model.ProductVariantStickerBlocks)
                    {
                        sb.AppendLine($"  - Product Id = [{item.ProductId}]: {item.DivSmallBlock}");
                    }
                }
                
                await DebugLogMessageAsync(sb.ToString());
            }

            // The newer view is used for every zone except the one handled earlier.
            var path = await ResolveViewPathHelper.GetThemesPathAsync("StickersPictureView.cshtml");
            return View(path, model);
        }

        #endregion
    }
}

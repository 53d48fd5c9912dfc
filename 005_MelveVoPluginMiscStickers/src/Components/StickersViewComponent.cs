/*
 * Renders per-product sticker badges into a storefront widget zone. Invoke resolves a product id
 * from the widget's additional data, then reads from the static cache, or builds, a
 * StickerBlockModel keyed by product, active customer role ids, store and language. Inside the
 * cache factory, CreateStickerModel turns each sticker record into a StickerModel: it fills the
 * discount-percent and stock-quantity placeholders in the localized text and builds the attribute
 * strings, and ResolvePictureSourceUrl supplies picture URLs cached per sticker. The models are
 * grouped by alignment and joined into a small and a big HTML string, which the Block view
 * renders. The cart zone instead renders the Basket view without a model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Helpers;
using MelveVo.Plugin.Misc.Stickers.Logger;
using MelveVo.Plugin.Misc.Stickers.Models;
using MelveVo.Plugin.Misc.Stickers.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Media;
using Nop.Services.Catalog;
using Nop.Services.Discounts;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Localization;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using static MelveVo.Plugin.Misc.Stickers.Models.StickerBlockModel;



namespace MelveVo.Plugin.Misc.Stickers.Components
{
    [ViewComponent(Name = "Stickers")]
    public class StickersViewComponent : NopViewComponent
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IStickerService _stickerService;
        private readonly IProductService _productService;
        private readonly IDiscountService _discountService;
        private readonly IWorkContext _workContext;
        private readonly IStaticCacheManager _cacheManager;
        private readonly IStoreContext _storeContext;
        private readonly IPictureService _pictureService;
        private readonly ILocalizationService _localizationService;
        private readonly StickersSettings _settings;
        private readonly MediaSettings _mediaSettings;
        private readonly ILogger _logger;
        private readonly AllaVex _allaVex;
        /// <summary>
        /// Copied from the settings once in the constructor, so changing the setting later does not
        /// affect an instance that already exists.
        /// </summary>
        private readonly bool showDebugInfo;

        #region Constructor

        public StickersViewComponent(IHttpContextAccessor httpContextAccessor,
            IStickerService stickerService,
            IProductService productService,
            IDiscountService discountService,
            IWorkContext workContext,
            IStaticCacheManager cacheManager,
            IStoreContext storeContext,
            IPictureService pictureService,
            ILocalizationService localizationService,
            StickersSettings settings,
            MediaSettings mediaSettings,
            ILogger logger)
        {
            _httpContextAccessor = httpContextAccessor;
            _stickerService = stickerService;
            _productService = productService;
            _discountService = discountService;
            _workContext = workContext;
            _cacheManager = cacheManager;
            _storeContext = storeContext;
            _pictureService = pictureService;
            _localizationService = localizationService;
            _settings = settings;
            _mediaSettings = mediaSettings;
            _logger = logger;

            showDebugInfo = _settings.showDebugInfo;
            // The logger object gets the same flag, and LogMessage forwards debug messages to it.
            _allaVex = new AllaVex(showDebugInfo);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Forwards only when debug info is on. Callers that build costly messages still check the
        /// flag first, so the string is not built when nothing will be logged.
        /// </summary>
        private void LogMessage(string message)
        {
            if (showDebugInfo)
            {
                _allaVex.LogMessage(message);
            }
        }

        /// <summary>
        /// Inserts a line break between each closing and the next opening tag so the generated
        /// block is readable in page source and in debug logs. For example "&lt;div&gt;&lt;img
        /// /&gt;&lt;/div&gt;" becomes "&lt;div&gt;", "&lt;img /&gt;", "&lt;/div&gt;" on three
        /// lines. Null or empty input is returned unchanged.
        /// </summary>
        private string CleanupHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            text = text.Replace("><", ">\r\n<");

            return text;
        }

        /// <summary>
        /// Both outputs start empty and stay empty when the record is null or has no picture id.
        /// The two sizes are cached separately, each under a key formatted from the sticker id with
        /// a cache time of 60. A missing picture yields an empty string, and that empty result is
        /// cached as well.
        /// </summary>
        private void ResolvePictureSourceUrl(StickerRecord stickerRecord, out string pictureBigUrl, out string pictureSmallUrl)
        {
            pictureBigUrl = "";
            pictureSmallUrl = "";

            if (stickerRecord == null || stickerRecord.PictureId == 0)
            {
                return;
            }

            string cacheKey = string.Format(StickerDefaults.PictureBigUrlSource, stickerRecord.Id);
            pictureBigUrl = _cacheManager.Get<string>(cacheKey, () =>
            {
                var picture = _pictureService.GetPictureById(stickerRecord.PictureId);
                if (picture == null)
                {
                    return "";
                }

                // The sticker's own width setting is the target size, so the small and big URLs
                // differ only in the size requested.
                int pictureSize = stickerRecord.BigPictureWidth;

                return _pictureService.GetPictureUrl(picture, pictureSize, false);
            }, 60);

            cacheKey = string.Format(StickerDefaults.PictureSmallUrlSource, stickerRecord.Id);
            pictureSmallUrl = _cacheManager.Get<string>(cacheKey, () =>
            {
                var picture = _pictureService.GetPictureById(stickerRecord.PictureId);
                if (picture == null)
                {
                    return "";
                }

                int pictureSize = stickerRecord.SmallPictureWidth;

                return _pictureService.GetPictureUrl(picture, pictureSize, false);
            }, 60);
        }

        /// <summary>
        /// Builds the display data for one sticker on one product. The percent placeholder is
        /// resolved before the quantity placeholder, and each is replaced even when no value is
        /// found, so the raw token never reaches the page.
        /// </summary>
        private StickerModel CreateStickerModel(StickerRecord stickerRecord, int productId)
        {
            string pictureSmallUrl = "";
            string pictureBigUrl = "";
            string pictureSmallDiv, pictureBigDiv;
            string textSmallDiv, textBigDiv;
            ResolvePictureSourceUrl(stickerRecord, out pictureBigUrl, out pictureSmallUrl);

            StickerModel stickerModel = new StickerModel { SystemName = stickerRecord.SystemName };

            #region Prepare model data

            stickerModel.ProductId = productId;
            stickerModel.TextMessage = _localizationService.GetLocalized(stickerRecord, x => x.TextMessage);

            // The percent comes from the sticker's linked discount when that discount is
            // percentage-based and positive. Otherwise it is derived from the product's prices
            // below.
            if (!string.IsNullOrWhiteSpace(stickerModel.TextMessage) &&
                stickerModel.TextMessage.Contains(StickerDefaults.TextMessagePercent))
            {
                string discountText = "";

                if (stickerRecord.DiscountId > 0)
                {
                    var discountRecord = _discountService.GetDiscountById(stickerRecord.DiscountId);
                    if (discountRecord != null && discountRecord.UsePercentage && discountRecord.DiscountPercentage > 0)
                    {
                        // Math.Round on a decimal rounds a midpoint to the even neighbour, so 12.5
                        // shows as 12 and 13.5 as 14.
                        discountText = string.Format(StickerDefaults.DiscountPercent, Math.Round(discountRecord.DiscountPercentage, 0));
                    }
                }

                // Also reached when the linked discount exists but is a fixed amount or zero, or
                // when the sticker has no discount.
                if (string.IsNullOrWhiteSpace(discountText))
                {
                    var product = _productService.GetProductById(stickerModel.ProductId);
                    if (product != null)
                    {
                        decimal discountPercent = decimal.Zero;
                        decimal oldPrice = product.OldPrice;
                        // With no old price, the current price becomes the reference. A percent
                        // then appears only if an applied discount lowers the price below it.
                        if (oldPrice == decimal.Zero)
                            oldPrice = product.Price;
                        decimal productPrice = product.Price;
                        decimal productDiscountPrice = product.Price;

                        // Only SKU-assigned, positive-percentage discounts that validate for the
                        // current customer are considered. The lowest resulting price wins, and
                        // the discounts are not combined. A discount that throws during validation
                        // is skipped.
                        if (product.HasDiscountsApplied)
                        {
                            foreach (var discountRecord in product.AppliedDiscounts)
                            {
                                try
                                {
                                    if (discountRecord.DiscountType == DiscountType.AssignedToSkus &&
                                        discountRecord.DiscountPercentage > 0 &&
                                        _discountService.ValidateDiscount(discountRecord, _workContext.CurrentCustomer).IsValid)
                                    {
                                        // Example: price 80 with a 25 percent discount gives 80 *
                                        // 75 / 100 = 60.
                                        decimal discountAmount = productPrice * (100 - discountRecord.DiscountPercentage) / 100;
                                        if (discountAmount < productDiscountPrice)
                                            productDiscountPrice = discountAmount;
                                    }
                                }
                                catch { }
                            }
                        }

                        // Requires a positive discounted price strictly below a positive reference
                        // price. Example: old price 100 and discounted price 60 give (100 - 60) /
                        // 100 * 100 = 40, shown as 40.
                        if (oldPrice > decimal.Zero && oldPrice > productDiscountPrice && productDiscountPrice > decimal.Zero)
                        {
                            discountPercent = (oldPrice - productDiscountPrice) / oldPrice * 100;
                            if (discountPercent > decimal.Zero)
                            {
                                // Tiny discounts are raised to 0.5 so they still show something.
                                // Up to 1 percent keeps one decimal and anything above is a whole
                                // number, so 0.3 shows 0.5, 0.84 shows 0.8 and 1.6 shows 2.
                                if (discountPercent < 0.5M)
                                    discountPercent = 0.5M;
                                if (discountPercent > 1)
                                {
                                    discountText = string.Format(StickerDefaults.DiscountPercent, Math.Round(discountPercent, 0));
                                }
                                else
                                {
                                    discountText = string.Format(StickerDefaults.DiscountPercent, Math.Round(discountPercent, 1));
                                }
                            }
                        }

                    }
                }

                // If no percent was found, the placeholder is removed and replaced by an empty
                // string.
                stickerModel.TextMessage = stickerModel.TextMessage.Replace(StickerDefaults.TextMessagePercent, discountText);
            }

            if (!string.IsNullOrWhiteSpace(stickerModel.TextMessage) &&
                stickerModel.TextMessage.Contains(StickerDefaults.TextMessageQuantity))
            {
                string countText = "";
                var product = _productService.GetProductById(stickerModel.ProductId);
                if (product != null)
                {
                    // Uses the total stock quantity. A missing product leaves the placeholder
                    // replaced by an empty string.
                    countText = _productService.GetTotalStockQuantity(product).ToString();
                }
                stickerModel.TextMessage = stickerModel.TextMessage.Replace(StickerDefaults.TextMessageQuantity, countText);
            }

            int fontSize = stickerRecord.FontSize;
            // Defaults to 12 when unset or negative. The value is used below as a pixel width in
            // the text style, not as a font size.
            if (fontSize <= 0) fontSize = 12;

            stickerModel.ImageSmallUrl = pictureSmallUrl;
            stickerModel.ImageBigUrl = pictureBigUrl;

            // Each attribute string starts with a space so it can be appended right after "<div".
            // The small and big variants differ only in their picture class and style. Both text
            // variants read the same TextCssClass and TextCssStyle, so they come out identical.
            string pictureSmallCss = "";
            string textSmallCss = "";
            if (!string.IsNullOrWhiteSpace(stickerRecord.SmallPictureCssClass))
            {
                pictureSmallCss = @" class=""" + stickerRecord.SmallPictureCssClass + @"""";
            }
            if (!string.IsNullOrWhiteSpace(stickerRecord.SmallPictureCssStyle))
            {
                pictureSmallCss = pictureSmallCss + @" style=""" + stickerRecord.SmallPictureCssStyle + @"""";
            }

            if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssClass))
            {
                textSmallCss = @" class=""" + stickerRecord.TextCssClass + @"""";
            }
            if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssStyle))
            {
                string styleText = stickerRecord.TextCssStyle;
                // The width is prepended only when the style mentions neither width nor height,
                // matched as plain substrings. So "line-height:2" also suppresses it, while
                // "color:red" with size 12 becomes width:12px;color:red.
                if (styleText.IndexOf(@"width", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                    styleText.IndexOf(@"height", StringComparison.InvariantCultureIgnoreCase) == -1)
                {
                    styleText = @"width:" + fontSize.ToString() + "px;" + styleText;
                }

                textSmallCss = textSmallCss + @" style=""" + styleText + @"""";
            }
            else
            {
                // Without a custom style the text element still gets a fixed width from fontSize.
                textSmallCss = textSmallCss + @" style=""width:" + fontSize.ToString() + @"px;""";
            }
            pictureSmallDiv = pictureSmallCss;
            textSmallDiv = textSmallCss;

            string pictureBigCss = "";
            string textBigCss = "";
            if (!string.IsNullOrWhiteSpace(stickerRecord.BigPictureCssClass))
            {
                pictureBigCss = @" class=""" + stickerRecord.BigPictureCssClass + @"""";

            }
            if (!string.IsNullOrWhiteSpace(stickerRecord.BigPictureCssStyle))
            {
                pictureBigCss = pictureBigCss + @" style=""" + stickerRecord.BigPictureCssStyle + @"""";
            }

            if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssClass))
            {
                textBigCss = @" class=""" + stickerRecord.TextCssClass + @"""";
            }
            if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssStyle))
            {
                string styleText = stickerRecord.TextCssStyle;
                if (styleText.IndexOf(@"width", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                    styleText.IndexOf(@"height", StringComparison.InvariantCultureIgnoreCase) == -1)
                {
                    styleText = @"width:" + fontSize.ToString() + "px;" + styleText;
                }

                textBigCss = textBigCss + @" style=""" + styleText + @"""";
            }
            else
            {
                textBigCss = textBigCss + @" style=""width:" + fontSize.ToString() + @"px;""";
            }
            pictureBigDiv = pictureBigCss;
            textBigDiv = textBigCss;

            stickerModel.PictureSmallDiv = pictureSmallDiv;
            stickerModel.TextSmallDiv = textSmallDiv;
            stickerModel.PictureBigDiv = pictureBigDiv;
            stickerModel.TextBigDiv = textBigDiv;
            #endregion

            return stickerModel;
        }
        #endregion

        /// <summary>
        /// An empty zone renders nothing. The cart zone is checked before the product id is
        /// resolved, so it renders even without additional data.
        /// </summary>
        public IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            if (string.IsNullOrWhiteSpace(widgetZone))
            {
                return Content("");
            }

            if (showDebugInfo)
            {
                LogMessage($@"{widgetZone} was invoked with additionaldata {additionalData}");
            }

            if(widgetZone.Equals(ConstPublicViewWidgetZone.CartPublicViewWidgetZone, StringComparison.InvariantCultureIgnoreCase))
            {
                return View(ResolveViewPathHelper.GetThemesPath(@"Nop.Tasty.Basket.cshtml")); 
            }

            #region Resolve product Id

            // Product details models, product overview models and plain ints are accepted as the
            // source of the product id. Any other type leaves the id at 0, which renders nothing.
            if (additionalData == null)
            {
                return Content("");
            }

            int productId = 0;
            try
            {
                if (additionalData != null)
                {
                    if (additionalData is ProductDetailsModel)
                    {
                        productId = ((ProductDetailsModel)additionalData).Id;
                    }

                    else if (additionalData is ProductOverviewModel)
                    {
                        productId = ((ProductOverviewModel)additionalData).Id;
                    }

                    else if (additionalData is int)
                    {
                        productId = (int)additionalData;
                    }
                }
            }
            catch
            {
                productId = 0;
            }
            if (productId == 0)
            {
                return Content("");
            }
            #endregion

            #region Get editing data

            // Only active roles go into the key, joined in the order the customer's role
            // collection returns them. The store and language are included because the records are
            // filtered by store and the text is localized.
            List<int> customerRoleIds = _workContext.CurrentCustomer.CustomerRoles
                .Where(cr => cr.Active)
                .Select(cr => cr.Id)
                .ToList();
            string customerRoleIdsStr = string.Join(",", customerRoleIds);

            string cacheKey = string.Format(StickerDefaults.StickerStickerProductKey, productId, customerRoleIdsStr, _storeContext.CurrentStore.Id, _workContext.WorkingLanguage.Id);

            // The factory result is cached even when it holds no stickers, so products without
            // stickers skip the database on later calls with the same key.
            StickerBlockModel stickerBlock = _cacheManager.Get(cacheKey, () =>
            {
                StickerBlockModel model = new StickerBlockModel();
                model.ProductId = productId;

                int pictureSize = _mediaSettings.ProductDetailsPictureSize;
                // Caps sticker pictures at the product details picture size. A size of 550 gives
                // max-height:550px.
                string cssStyle = string.Format(@"max-width:100%;max-height:{0}px;width:auto;height:auto", pictureSize);
                model.CssStyle = cssStyle;


                //Get data
                IList<StickerRecord> stickerRecords = _stickerService.GetStickerRecordsByProductId(productId, _storeContext.CurrentStore.Id);
                if (!stickerRecords.Any())
                {
                    return model;
                }

                if (showDebugInfo)
                {
                    LogMessage($@"Product id: {productId} has {stickerRecords.Count()} stickers");
                }

                // Records are taken in the order the service returns them. A record marked
                // LastSticker is still included, but every record after it is dropped.
                foreach (StickerRecord stickerRecord in stickerRecords)
                {
                    StickerModel stickerModel = CreateStickerModel(stickerRecord, productId);

                    model.Stickers.Add(stickerModel);
                    // Each sticker appears both in the flat list and in the list for its
                    // alignment. Only the alignment lists feed the HTML below.
                    model.StickersDic[stickerRecord.AlignmentType].Add(stickerModel);

                    if (stickerRecord.LastSticker)
                    {
                        break;
                    }
                }

                StringBuilder divSmallBlock = new StringBuilder();
                StringBuilder divBigBlock = new StringBuilder();
                // Rows are emitted in the order Enum.GetValues returns the alignment values. Each
                // alignment with stickers gets one row whose class ends in the lowercased
                // alignment name, and empty alignments emit nothing.
                foreach (AlignmentTypeAdjustment alignmentType in Enum.GetValues(typeof(AlignmentTypeAdjustment)))
                {
                    if (model.StickersDic[alignmentType] != null &&
                        model.StickersDic[alignmentType].Count() > 0)
                    {
                        divSmallBlock.Append(@"<div class=""zendatraBlock-itemRow-" + alignmentType.ToString().ToLower() + @""">");
                        foreach (StickerModel sticker in model.StickersDic[alignmentType])
                        {
                            // Each item holds a picture div carrying the sticker's small
                            // attributes, then an optional wrapped text div and an optional image.
                            // An item can therefore show text only, an image only, both, or an
                            // empty box.
                            divSmallBlock.Append(@"<div class=""zendatraBlock-item"">");
                            divSmallBlock.Append(@"<div" + sticker.PictureSmallDiv + @">");
                            if (!string.IsNullOrWhiteSpace(sticker.TextMessage))
                            {
                                divSmallBlock.Append(@"<div>");
                                divSmallBlock.Append(@"<div" + sticker.TextSmallDiv + @">" + sticker.TextMessage + @"</div>");
                                divSmallBlock.Append(@"</div>");
                            }
                            if (!string.IsNullOrWhiteSpace(sticker.ImageSmallUrl))
                            {
                                divSmallBlock.Append(@"<img obj=""" + sticker.SystemName + @""" src=""" + sticker.ImageSmallUrl + @""" alt=""" + sticker.SystemName + @""" />");
                            }
                            divSmallBlock.Append(@"</div>");
                            divSmallBlock.Append(@"</div>");
                        }
                        divSmallBlock.Append(@"</div>");

                        // The big block repeats the same structure using the big attributes and
                        // the big image URL.
                        divBigBlock.Append(@"<div class=""zendatraBlock-itemRow-" + alignmentType.ToString().ToLower() + @""">");

                        foreach (StickerModel sticker in model.StickersDic[alignmentType])
                        {
                            divBigBlock.Append(@"<div class=""zendatraBlock-item"">");
                            divBigBlock.Append(@"<div" + sticker.PictureBigDiv + @">");
                            if (!string.IsNullOrWhiteSpace(sticker.TextMessage))
                            {
                                divBigBlock.Append(@"<div>");
                                divBigBlock.Append(@"<div" + sticker.TextBigDiv + @">" + sticker.TextMessage + @"</div>");
                                divBigBlock.Append(@"</div>");
                            }
                            if (!string.IsNullOrWhiteSpace(sticker.ImageBigUrl))
                            {
                                divBigBlock.Append(@"<img obj=""" + sticker.SystemName + @""" src=""" + sticker.ImageBigUrl + @""" alt=""" + sticker.SystemName + @""" />");
                            }
                            divBigBlock.Append(@"</div>");
                            divBigBlock.Append(@"</div>");
                        }
                        divBigBlock.Append(@"</div>");
                    }

                }

                model.DivSmallBlock = CleanupHtml(divSmallBlock.ToString());
                model.DivBigBlock = CleanupHtml(divBigBlock.ToString());

                return model;
            });

            // Both blocks are empty only when no sticker was added, because any sticker produces
            // at least its row and item divs.
            if (string.IsNullOrWhiteSpace(stickerBlock.DivSmallBlock) && string.IsNullOrWhiteSpace(stickerBlock.DivBigBlock))
            {
                LogMessage($@"No data to show for product id: {productId}");

                return Content("");
            }

            // Set after the cache lookup because it depends on the current request method, which
            // is not part of the cache key.
            stickerBlock.IsPost = _httpContextAccessor.HttpContext.Request.Method.Equals(@"POST", StringComparison.InvariantCultureIgnoreCase);

            if (showDebugInfo)
            {
                StringBuilder logMsg = new StringBuilder();
                logMsg.AppendLine($@"Product id: {productId} isPost:{stickerBlock.IsPost}");
                if (!string.IsNullOrWhiteSpace(stickerBlock.DivSmallBlock))
                {
                    logMsg.AppendLine(@"stickerBlock.DivSmallBlock: " + stickerBlock.DivSmallBlock);
                }

                if (!string.IsNullOrWhiteSpace(stickerBlock.DivBigBlock))
                {
                    logMsg.AppendLine(@"stickerBlock.DivBigBlock: " + stickerBlock.DivBigBlock);
                }
                LogMessage(logMsg.ToString());

            }
            #endregion

            // The Block view receives the model with both prebuilt HTML blocks, the picture size
            // style and the post flag.
            return View(ResolveViewPathHelper.GetThemesPath(@"Nop.Tasty.Block.cshtml"), stickerBlock);
        }
    }
}

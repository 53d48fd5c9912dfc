/*
 * Builds the storefront view models for stickers: the sticker block shown for a product, the top
 * menu entries, and a virtual category page that lists the products tied to a sticker. Each public
 * prepare method reads the current customer's role ids, the store and the working language, puts
 * them into a static cache key and builds the model inside the cache callback, so a built model is
 * reused until its cache entry is cleared. For the product block, records from the processing
 * service become sticker models through PrepareStickerModelAsync, which resolves picture URLs,
 * fills text tokens and builds the div attributes. They are then rendered into two prebuilt HTML
 * strings, one small and one big. The virtual category runs through
 * PrepareCategoryProductsModelAsync and PrepareCatalogProductsAsync, which hand sorting, paging
 * and product overviews to the nopCommerce catalog and product model factories.
 */
using System.Linq.Expressions;
using System.Text;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Infrastructure.Cache;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using MelveVo.Plugin.Misc.StickerManager.Models;
using MelveVo.Plugin.Misc.StickerManager.Services;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Media;
using Nop.Services;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Web.Factories;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.StickerManager.Factories;

public class StickerBlockModelFactory : IStickerBlockModelFactory
{
    #region Fields

    private readonly IProductModelFactory _productModelFactory;
    private readonly ICatalogModelFactory _catalogModelFactory;
    private readonly IStickerManagerProcessingService _stickerManagerProcessingService;
    private readonly IProductService _productService;
    private readonly IDiscountService _discountService;
    private readonly ICustomerService _customerService;
    private readonly IWorkContext _workContext;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly IStoreContext _storeContext;
    private readonly IPictureService _pictureService;
    private readonly ILocalizationService _localizationService;
    private readonly StickerManagerSettings _settings;
    private readonly CatalogSettings _catalogSettings;
    private readonly MediaSettings _mediaSettings;
    /// <summary>
    /// Built in the constructor rather than injected, and given the debug flag when it is created.
    /// </summary>
    private readonly AllaVex _logger;
    /// <summary>
    /// Copied once from the settings at construction, so this instance keeps the value it read
    /// then.
    /// </summary>
    private readonly bool _showDebugInfo;

    #endregion Fields

    #region Ctor

    public StickerBlockModelFactory(
        IProductModelFactory productModelFactory,
        ICatalogModelFactory catalogModelFactory,
        IStickerManagerProcessingService stickerManagerProcessingService,
        IProductService productService,
        IDiscountService discountService,
        ICustomerService customerService,
        IWorkContext workContext,
        IStaticCacheManager staticCacheManager,
        IStoreContext storeContext,
        IPictureService pictureService,
        ILocalizationService localizationService,
        StickerManagerSettings settings,
        CatalogSettings catalogSettings,
        MediaSettings mediaSettings)
    {
        _productModelFactory = productModelFactory;
        _catalogModelFactory = catalogModelFactory;
        _stickerManagerProcessingService = stickerManagerProcessingService;
        _productService = productService;
        _discountService = discountService;
        _customerService = customerService;
        _workContext = workContext;
        _staticCacheManager = staticCacheManager;
        _storeContext = storeContext;
        _pictureService = pictureService;
        _localizationService = localizationService;
        _settings = settings;
        _catalogSettings = catalogSettings;
        _mediaSettings = mediaSettings;

        // The flag must be read before the logger is created, because the logger takes it as its
        // argument.
        _showDebugInfo = _settings.showDebugInfo;
        _logger = new AllaVex(_showDebugInfo);
    }

    #endregion Ctor

    #region Utilities
    /// <summary>
    /// Log the message
    /// </summary>
    private async Task LogAnyMessageAsync(string message)
    {
        // Nothing is written unless the debug flag is on; callers also test the flag first, so the
        // interpolated message is only built when it will be logged.
        if (_showDebugInfo)
            await _logger.LogMessageAsync(message);
    }

    /// <summary>
    /// Merge two nearby <div> blocks into one (contiguous occurrences only)
    /// </summary>
    private string PowerDivMerge(string HTMLtext)
    {
        // Null or empty input comes back unchanged.
        if (string.IsNullOrEmpty(HTMLtext))
            return HTMLtext;
        // Every occurrence is replaced in one pass and only a bare "<div>" with no attributes
        // matches, e.g. "a</div></div><div>b" becomes "a</div>b".
        HTMLtext = HTMLtext.Replace("</div></div><div>", "</div>");
        return HTMLtext;
    }

    /// <summary>
    /// Get URL's
    /// </summary>

    private async Task<(string urlBigPicture, string urlSmallPicture)> GetBigAndSmallPictureUrlsByIdAsync(StickerRecord stickerRecord)
    {
        // Empty strings are the "no picture" result; the HTML builder skips the <img> tag when a
        // URL is blank.
        string urlBigPicture = "";
        string urlSmallPicture = "";
        // A null record or a PictureId of 0 returns both empty URLs without touching the cache.
        if (stickerRecord == null || stickerRecord.PictureId == 0)
            return (urlBigPicture, urlSmallPicture);

        // Keyed by the sticker record's Id, with a separate key for each size; when the picture is
        // not found the callback returns an empty string and that result is what the cache gets.
        urlBigPicture = await _staticCacheManager.GetAsync(_staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Sticker_Big_Picture_By_Id_CacheKey, stickerRecord.Id), async () =>
        {
            var pictureBig = await _pictureService.GetPictureByIdAsync(stickerRecord.PictureId);
            var urlPicture = "";
            if (pictureBig != null)
            {
                (urlPicture, _) = await _pictureService.GetPictureUrlAsync(pictureBig, stickerRecord.BigPictureWidth);
            }
            return urlPicture;
        });

        // Same as the big URL but with its own key and SmallPictureWidth; the picture is loaded
        // again here because each callback runs only on its own cache miss.
        urlSmallPicture = await _staticCacheManager.GetAsync(_staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Sticker_Small_Picture_By_Id_CacheKey, stickerRecord.Id), async () =>
        {
            var pictureSmall = await _pictureService.GetPictureByIdAsync(stickerRecord.PictureId);
            var urlPicture = "";
            if (pictureSmall != null)
            {
                (urlPicture, _) = await _pictureService.GetPictureUrlAsync(pictureSmall, stickerRecord.SmallPictureWidth);
            }
            return urlPicture;
        });

        return (urlBigPicture, urlSmallPicture);
    }

    #endregion Utilities

    #region Methods

    /// <summary>
    /// Prepare the sticker block model
    /// </summary>
    /// <param name="productId">Product id</param>
    /// <param name="price">Product price</param>
    /// <returns>Sticker block model</returns>
    public virtual async Task<StickerBlockModel> PrepareStickerBlockModelAsync(int productId, decimal price)
    {
        // The role ids of the current customer are both part of the cache key and the filter
        // passed to the processing service.
        var allowedCustomerRolesIds = await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync());
        // For example roles 1 and 3 give "1,3" in the key.
        var commaSeparatedAllowedCustomerRoleIds = string.Join(",", allowedCustomerRolesIds);
        var store = await _storeContext.GetCurrentStoreAsync();
        // Product, roles, store and language together form the key, so each combination gets its
        // own cached block.
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Sticker_Page_CacheKey, productId, commaSeparatedAllowedCustomerRoleIds, store.Id, (await _workContext.GetWorkingLanguageAsync()).Id);
        var cachedModel = await _staticCacheManager.GetAsync(cacheKey, async () =>
        {
            // The product details picture size caps the block width, e.g. 550 gives "max-width:
            // 550px;".
            int bigPictureSize = _mediaSettings.ProductDetailsPictureSize;

            string maximumSizeSetting = string.Format("max-width: {0}px;", bigPictureSize);

            var model = new StickerBlockModel
            {
                ProductId = productId,
                CssStyle = maximumSizeSetting // Set CssStyle based on maximumSizeSetting
            };

            // The processing service filters the records by product, store, roles and price.
            var stickerRecords = await _stickerManagerProcessingService.GetStickerRecordsByProductIdAsync(productId, store.Id, allowedCustomerRolesIds, price);

            // With no records the model is returned with no stickers and with DivSmallBlock and
            // DivBigBlock left unset, and that model is what gets cached.
            if (!stickerRecords.Any())
                return model;

            if (_showDebugInfo)
            {
                await LogAnyMessageAsync($"PrepareStickerBlockModelAsync: ProductId: {productId}, Count of Stickers = {stickerRecords.Count()}");
            }

            // Records are handled in the order the service returns them.
            foreach (var stickerRecord in stickerRecords)
            {
                var stickerModel = await PrepareStickerModelAsync(stickerRecord, productId, price);
                model.Stickers.Add(stickerModel);
                // Each sticker goes into the flat list and into the bucket for its alignment; the
                // bucket is indexed and added to directly, with no creation step here.
                model.StickersDic[stickerRecord.AlignmentType].Add(stickerModel);

                // A record flagged LastSticker is still added, but all records after it are
                // dropped.
                if (stickerRecord.LastSticker)
                    break;
            }

            StringBuilder sbSmall = new StringBuilder();
            StringBuilder sbBig = new StringBuilder();

            // Groups are written in the enum's declaration order, not in record order; within a
            // group the stickers keep record order, and empty groups write no markup.
            foreach (AlignmentTypeAdjustment at in Enum.GetValues(typeof(AlignmentTypeAdjustment)))
            {
                if (model.StickersDic[at] != null && (model.StickersDic[at]).Any())
                {
                    // The group class is the alignment name in lower case, so a value named Abc
                    // gives class "zendatra_stbl_abc".
                    sbSmall.Append("<div class=\"zendatra_stbl_" + at.ToString().ToLower() + "\">");
                    sbBig.Append("<div class=\"zendatra_stbl_" + at.ToString().ToLower() + "\">");

                    foreach (var item in model.StickersDic[at])
                    {
                        //Picture DIV
                        sbSmall.Append("<div class=\"zendatra_stkr\">");
                        // PictureSmallDiv is either empty or begins with a space, so joining it to
                        // "<div" always forms one opening tag.
                        sbSmall.Append("<div" + item.PictureSmallDiv + ">");
                        // Each sticker writes a stkr div holding a picture div, with an optional
                        // text container and an optional image inside it; the two closing tags
                        // below must stay in step with these openings.
                        if (!string.IsNullOrWhiteSpace(item.TextMessage))
                        {
                            sbSmall.Append("<div class=\"zendatra_containerpic\">");
                            // TextMessage is inserted as-is, so the HTML that the discount token
                            // format produces is rendered as markup.
                            sbSmall.Append("<div" + item.TextSmallDiv + ">" + item.TextMessage + "</div>");
                            sbSmall.Append("</div>");
                        }
                        if (!string.IsNullOrWhiteSpace(item.ImageSmallUrl))
                        {
                            // The real URL goes into data-original and src holds a fixed inline
                            // data URI; the SystemName is used as an extra class and as the alt
                            // text.
                            sbSmall.Append("<img class=\"lazy-b " + item.SystemName + "\" src=\"" + "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAAAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==" + "\" " + "data-original=\"" + item.ImageSmallUrl + "\" alt=\"" + item.SystemName + "\" />"); // These lazyloading attributes SHOULD NOT REMOVE
                        }
                        sbSmall.Append("</div>");
                        sbSmall.Append("</div>");

                        //First layer DIV
                        sbBig.Append("<div class=\"zendatra_stkr\">");
                        sbBig.Append("<div" + item.PictureBigDiv + ">");
                        if (!string.IsNullOrWhiteSpace(item.TextMessage))
                        {
                            sbBig.Append("<div class=\"zendatra_containerpic\">");
                            sbBig.Append("<div" + item.TextBigDiv + ">" + item.TextMessage + "</div>");
                            sbBig.Append("</div>");
                        }
                        if (!string.IsNullOrWhiteSpace(item.ImageBigUrl))
                        {
                            sbBig.Append("<img class=\"lazy-b " + item.SystemName + "\" src=\"" + "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAAAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==" + "\" " + "data-original=\"" + item.ImageBigUrl + "\" alt=\"" + item.SystemName + "\" />"); // These lazyloading attributes SHOULD NOT REMOVE
                        }
                        sbBig.Append("</div>");
                        sbBig.Append("</div>");
                    }

                    // Closes the alignment group div opened at the start of this group.
                    sbSmall.Append("</div>");
                    sbBig.Append("</div>");
                }
            }

            // Both strings go through PowerDivMerge before they are stored on the cached model.
            model.DivSmallBlock = PowerDivMerge(sbSmall.ToString());
            model.DivBigBlock = PowerDivMerge(sbBig.ToString());

            return model;
        });

        return cachedModel;
    }

    /// <summary>
    /// Prepare the sticker block model
    /// </summary>
    /// <param name="stickerRecord">The sticker record</param>
    /// <param name="productId">Product id</param>
    /// <param name="price">Product price</param>
    /// <returns>Sticker Blockmodel</returns>
    private async Task<StickerBlockModel.StickerModel> PrepareStickerModelAsync(StickerRecord stickerRecord, int productId, decimal price)
    {
        // Both URLs come from per-sticker cache entries, so only the first build for a sticker
        // loads the picture.
        var urls = await GetBigAndSmallPictureUrlsByIdAsync(stickerRecord);

        var urlPictureBig = urls.urlBigPicture;

        var urlPictureSmall = urls.urlSmallPicture;

        var model = new StickerBlockModel.StickerModel()
        {
            SystemName = stickerRecord.SystemName,
            ProductId = productId,
            TextMessage = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.TextMessage),
        };

        //process the text message to add discount percentage, stock available and time valid
        if (!string.IsNullOrWhiteSpace(model.TextMessage))
        {
            //Add discount percentage to text
            if (model.TextMessage.Contains(StickerManagerDefaults.TokenDiscountPercentage))
            {
                var token = string.Empty;

                // The sticker's own discount is tried first and used only when it is a percentage
                // discount above zero, e.g. 12.6 is shown as 13.
                if (stickerRecord.DiscountId > 0)
                {
                    var discount = await _discountService.GetDiscountByIdAsync(stickerRecord.DiscountId);

                    if (discount != null && discount.UsePercentage && discount.DiscountPercentage > 0)
                    {
                        // Math.Round on a decimal rounds a midpoint to the even neighbour, so 12.5
                        // becomes 12.
                        token = string.Format(StickerManagerDefaults.HtmlDiscountPercantage, Math.Round(discount.DiscountPercentage, 0));
                    }
                }

                // Without a usable discount, the percentage is worked out from the product's old
                // price and the price passed in.
                if (string.IsNullOrWhiteSpace(token))
                {
                    var product = await _productService.GetProductByIdAsync(model.ProductId);

                    decimal percentDiscount = 0;
                    if (product != null)
                    {
                        // An OldPrice of 0 falls back to the product's current Price.
                        decimal OldPrice =
                            product.OldPrice != 0
                                ? product.OldPrice
                                : product.Price;

                        // A discount is only computed when both prices are positive and the passed
                        // price is lower, e.g. old 80 and price 60 give 25.
                        if (OldPrice > 0 && OldPrice > price && price > 0)
                        {
                            percentDiscount = (OldPrice - price) / OldPrice * 100;

                            if (percentDiscount > 0)
                            {
                                // Small discounts are raised to 0.5 so that a real reduction never
                                // shows as 0.
                                if (percentDiscount < (decimal)0.5)
                                {
                                    percentDiscount = (decimal)0.5;
                                }

                                // Values above 1 are shown as whole numbers; values from 0.5 to 1
                                // keep one decimal, e.g. 0.84 shows as 0.8.
                                if (percentDiscount > 1)
                                {
                                    token = string.Format(StickerManagerDefaults.HtmlDiscountPercantage, Math.Round(percentDiscount, 0));
                                }
                                else
                                {
                                    token = string.Format(StickerManagerDefaults.HtmlDiscountPercantage, Math.Round(percentDiscount, 1));
                                }
                            }
                        }
                    }
                }

                // When no percentage could be found the token becomes empty, so the placeholder is
                // removed and nothing is shown in its place.
                model.TextMessage = model.TextMessage.Replace(StickerManagerDefaults.TokenDiscountPercentage, token);
            }

            //Add stock available to text
            if (model.TextMessage.Contains(StickerManagerDefaults.TokenStockAvailable))
            {
                var token = string.Empty;

                var prd = await _productService.GetProductByIdAsync(model.ProductId);

                if (prd != null)
                {
                    // The total stock quantity from the product service fills the token, e.g. 7
                    // becomes "7"; a missing product leaves it empty.
                    var stock = await _productService.GetTotalStockQuantityAsync(prd);
                    token = stock.ToString();
                }

                model.TextMessage = model.TextMessage.Replace(StickerManagerDefaults.TokenStockAvailable, token);
            }

            //Add days valid to text
            if (model.TextMessage.Contains(StickerManagerDefaults.TokenDaysValid))
            {
                var token = string.Empty;

                var prd = await _productService.GetProductByIdAsync(model.ProductId);

                if (prd != null)
                {
                    // Only an end date still in the future gives a value; a null or past end date
                    // removes the token.
                    if (prd.AvailableEndDateTimeUtc != null && prd.AvailableEndDateTimeUtc > DateTime.UtcNow)
                    {
                        // The cast cuts off the fraction, so 2.9 days remaining shows as "2".
                        token = ((int)(prd.AvailableEndDateTimeUtc.Value - DateTime.UtcNow).TotalDays).ToString();
                    }
                }

                model.TextMessage = model.TextMessage.Replace(StickerManagerDefaults.TokenDaysValid, token);
            }
        }

        // A FontSize of zero or less falls back to 12px.
        int fontSize = stickerRecord.FontSize > 0 ? stickerRecord.FontSize : 12;
        model.ImageSmallUrl = urlPictureSmall;
        model.ImageBigUrl = urlPictureBig;

        //base CssClass
        //Picture
        string picDivCssSmall = "";
        if (!string.IsNullOrWhiteSpace(stickerRecord.SmallPictureCssClass))
        {
            // Each attribute string starts with a space so it can be joined straight after "<div".
            picDivCssSmall = " class=\"" + stickerRecord.SmallPictureCssClass + "\"";
        }
        if (!string.IsNullOrWhiteSpace(stickerRecord.SmallPictureCssStyle))
        {
            picDivCssSmall += $" style=\"{stickerRecord.SmallPictureCssStyle}\"";
        }

        //Text
        string txtDivCssSmall = "";

        //1 use class
        if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssClass))
        {
            txtDivCssSmall = " class=\"" + stickerRecord.TextCssClass + "\"";
        }

        //2 use style
        if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssStyle))
        {
            string tsdc = stickerRecord.TextCssStyle;

            // A font-size is added only when the style has none; the check looks for "font-size:"
            // or "font-size :" in any letter case. For example "color:red;" with FontSize 14
            // becomes "font-size:14px;color:red;".
            if (!(tsdc.IndexOf("font-size:", StringComparison.InvariantCultureIgnoreCase) != -1 || tsdc.IndexOf("font-size :", StringComparison.InvariantCultureIgnoreCase) != -1))
            {
                tsdc = "font-size:" + fontSize + "px;" + tsdc;
            }
            txtDivCssSmall += $" style=\"{tsdc}\"";
        }
        else
        {
            // With no text style the div still gets a style holding only the font size, so the
            // text div always carries a style attribute.
            txtDivCssSmall += " style=\"font-size:" + fontSize + "px;\"";
        }

        model.PictureSmallDiv = picDivCssSmall;
        model.TextSmallDiv = txtDivCssSmall;

        //Picture
        string picDivCssBig = "";
        // Only the picture attributes differ between sizes; the big text div below uses the same
        // TextCssClass and TextCssStyle as the small one.
        if (!string.IsNullOrWhiteSpace(stickerRecord.BigPictureCssClass))
        {
            picDivCssBig = " class=\"" + stickerRecord.BigPictureCssClass + "\"";
        }
        if (!string.IsNullOrWhiteSpace(stickerRecord.BigPictureCssStyle))
        {
            picDivCssBig += $" style=\"{stickerRecord.BigPictureCssStyle}\"";
        }

        //Text
        string txtDivCssBig = "";

        //1 use class
        if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssClass))
        {
            txtDivCssBig = " class=\"" + stickerRecord.TextCssClass + "\"";
        }

        //2 use style
        if (!string.IsNullOrWhiteSpace(stickerRecord.TextCssStyle))
        {
            string tsdc = stickerRecord.TextCssStyle;

            if (!(tsdc.IndexOf("font-size:", StringComparison.InvariantCultureIgnoreCase) != -1 || tsdc.IndexOf("font-size :", StringComparison.InvariantCultureIgnoreCase) != -1))
            {
                tsdc = "font-size:" + fontSize + "px;" + tsdc;
            }
            txtDivCssBig += $" style=\"{tsdc}\"";
        }
        else
        {
            txtDivCssBig += " style=\"font-size:" + fontSize + "px;\"";
        }

        // These two strings are what the big HTML builder joins onto "<div".
        model.PictureBigDiv = picDivCssBig;
        model.TextBigDiv = txtDivCssBig;

        return model;
    }

    /// <summary>
    /// Prepare top menu stickers model
    /// </summary>
    /// <returns>Top menu stickers model</returns>
    public virtual async Task<StickerTopMenuModel> PrepareStickerTopMenuModelAsync()
    {
        var allowedCustomerRolesIds = await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync());
        var commaSeparatedAllowedCustomerRoleIds = string.Join(",", allowedCustomerRolesIds);
        var store = await _storeContext.GetCurrentStoreAsync();
        // The top menu key leaves out any product, so one model is shared by every page for a
        // given set of roles, store and language.
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Sticker_TopMenu_CacheKey, commaSeparatedAllowedCustomerRoleIds, store.Id, (await _workContext.GetWorkingLanguageAsync()).Id);

        var cachedModel = await _staticCacheManager.GetAsync(cacheKey, async () =>
        {
            var model = new StickerTopMenuModel();

            // Unlike the product block, every record returned here is listed; LastSticker is not
            // checked.
            var stickerRecords = await _stickerManagerProcessingService.GetStickerRecordsForHomePageAsync(store.Id, allowedCustomerRolesIds);

            if (!stickerRecords.Any())
                return model;

            if (_showDebugInfo)
            {
                await LogAnyMessageAsync($"PrepareStickerTopMenuModelAsync: StoreId: {store.Id}, Count of Stickers = {stickerRecords.Count()}");
            }

            foreach (var stickerRecord in stickerRecords)
            {
                // The name falls back from the localized TopMenuName to the localized Name and
                // then to the SystemName.
                var name = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.TopMenuName);
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.Name);
                }
                if (string.IsNullOrWhiteSpace(name))
                {
                    name = stickerRecord.SystemName;
                }
                model.TopMenuItems.Add(new StickerTopMenuModel.StickerTopMenuItemModel
                {
                    Id = stickerRecord.Id,
                    SystemName = stickerRecord.SystemName,
                    TopMenuName = name
                });
            }

            return model;
        });

        return cachedModel;
    }

    /// <summary>
    /// Prepare virtual category model based on the given sticker record
    /// </summary>
    /// <param name="stickerRecord">Sticker record</param>
    /// <param name="command">Catalog products command</param>
    /// <returns>Sticker block model</returns>
    public virtual async Task<VirtualCategoryModel> PrepareVirtualCategoryModelAsync(StickerRecord stickerRecord, CatalogProductsCommand command)
    {
        // Both arguments are checked before any localization or product query runs.
        if (stickerRecord is null)
            throw new ArgumentNullException(nameof(stickerRecord));

        if (command is null)
            throw new ArgumentNullException(nameof(command));

        var model = new VirtualCategoryModel
        {
            Id = stickerRecord.Id,
            SystemName = stickerRecord.SystemName,
            Name = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.Name),
            Description = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.Description),
            MetaKeywords = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.MetaKeywords),
            MetaDescription = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.MetaDescription),
            MetaTitle = await _localizationService.GetLocalizedAsync(stickerRecord, x => x.MetaTitle),
            CatalogProductsModel = await PrepareCategoryProductsModelAsync(stickerRecord, command)
        };
        return model;
    }

    /// <summary>
    /// Prepare category (catalog) products model based on the given sticker record
    /// </summary>
    /// <param name="stickerRecord">Sticker record</param>
    /// <param name="command">Catalog products command</param>
    /// <returns>Category products model</returns>
    public virtual async Task<CatalogProductsModel> PrepareCategoryProductsModelAsync(StickerRecord stickerRecord, CatalogProductsCommand command)
    {
        if (stickerRecord is null)
            throw new ArgumentNullException(nameof(stickerRecord));

        if (command is null)
            throw new ArgumentNullException(nameof(command));

        var model = new CatalogProductsModel
        {
            UseAjaxLoading = _catalogSettings.UseAjaxCatalogProductsLoading
        };

        var store = await _storeContext.GetCurrentStoreAsync();
        // Sorting, view mode and page-size options are prepared first; the product query below
        // reads command.OrderBy, PageNumber and PageSize only after these calls have run.
        await _catalogModelFactory.PrepareSortingOptionsAsync(model, command);
        await _catalogModelFactory.PrepareViewModesAsync(model, command);
        await _catalogModelFactory.PreparePageSizeOptionsAsync(model, command,
            _settings.AllowCustomersToSelectPageSize,
            _settings.PageSizeOptions,
            _settings.PageSize);

        // OrderBy is read with .Value, so it must hold a value by this point or the call throws.
        var products = await _stickerManagerProcessingService.GetAllProductsByStickerSystemNameAsync(
            stickerRecord,
            await _storeContext.GetCurrentStoreAsync(),
            (ProductSortingEnum)command.OrderBy.Value,
            command.PageNumber - 1,
            command.PageSize);

        await PrepareCatalogProductsAsync(model, products);

        return model;
    }

    protected virtual async Task PrepareCatalogProductsAsync(CatalogProductsModel model, IPagedList<Product> products, bool isFiltering = false)
    {
        // If a warning message is already set on the model, the product list is not filled at all.
        if (!string.IsNullOrEmpty(model.WarningMessage))
            return;

        // The no-result message is set only when filtering; the call shown here passes no flag, so
        // an empty result just gives an empty list with its paging data.
        if (!products.Any() && isFiltering)
        {
            model.NoResultMessage = await _localizationService.GetResourceAsync("StickerManagerPlugin.Catalog.Products.NoResult");

            return;
        }

        // Product overview models come from the nopCommerce product model factory, and the paging
        // data is then copied from the same paged list.
        model.Products = (await _productModelFactory.PrepareProductOverviewModelsAsync(products)).ToList();
        model.LoadPagedList(products);
    }

    #endregion Methods
}

/*
 * Renders a list of products as HTML for one store, for use in campaign messages. The method
 * resolves the store, the customer (the current one by default) and the working currency, and
 * stops with an empty string if the store or currency is missing. It then builds one
 * ProductTableModel per product, in input order, holding the localized name, SEO link, picture
 * URL, formatted prices converted into that currency, and review totals. Finally it passes the
 * list to a Razor view whose name comes from the template argument. Services are resolved from the
 * engine because the method is a static extension.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    /// <summary>
    /// Provides extension methods for <see cref="IMessageTokenProvider"/> to create tokens for smart campaigns.
    /// </summary>
    public static partial class MessageTokenProviderExtensions
    {
        /// <summary>
        /// Renders the products' html content with a specific template for a store.
        /// </summary>
        /// <param name="messageTokenProvider">The message token provider.</param>
        /// <param name="storeId">The store identifier.</param>
        /// <param name="template">The template used to generate the content.</param>
        /// <param name="products">The list of products.</param>
        /// <param name="customer">The customer, default is current.</param>
        /// <param name="languageId">The language identifier, default is 0.</param>
        /// <returns>A task representing the asynchronous operation, containing the rendered product html content.</returns>
        public static async Task<string> CreateSmartCampaignProductTableAsync(this IMessageTokenProvider messageTokenProvider, int storeId, string template, IList<Product> products, Customer customer = null, int languageId = 0)
        {
            //store info
            var store = await EngineContext.Current.Resolve<IStoreService>().GetStoreByIdAsync(storeId);
            // The URL is read before the null check, so storeURL is never null. A missing store
            // then ends the method with an empty result.
            var storeURL = store?.Url ?? string.Empty;
            if (store is null)
                return string.Empty;

            // A null customer argument falls back to the current work-context customer, whose
            // roles and tax settings drive the prices below.
            customer ??= await EngineContext.Current.Resolve<IWorkContext>().GetCurrentCustomerAsync();

            // The prices are converted into this currency. Without one, nothing is rendered.
            var currency = await GetWorkingCurrencyAsync(customer, storeId);
            if (currency is null)
                return string.Empty;

            //resolve needed services
            var productService = EngineContext.Current.Resolve<IProductService>();
            var productReviewService = EngineContext.Current.Resolve<IProductReviewService>();
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
            var priceCalculationService = EngineContext.Current.Resolve<IPriceCalculationService>();
            var currencyService = EngineContext.Current.Resolve<ICurrencyService>();
            var pictureService = EngineContext.Current.Resolve<IPictureService>();
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var taxService = EngineContext.Current.Resolve<Nop.Services.Tax.ITaxService>();
            var urlRecordService = EngineContext.Current.Resolve<Nop.Services.Seo.IUrlRecordService>();

            //get settings
            var localizationSettings = await settingService.LoadSettingAsync<Nop.Core.Domain.Localization.LocalizationSettings>(store.Id);
            var catalogSettings = await settingService.LoadSettingAsync<Nop.Core.Domain.Catalog.CatalogSettings>(store.Id);
            var campaignSettings = await settingService.LoadSettingAsync<SmartCampaignSettings>(store.Id);
            // With SEO-friendly language URLs, the returned language's UniqueSeoCode and a slash
            // are appended to the store URL. For example, a code of "en" turns the base URL into
            // base + "en/".
            if (localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
                storeURL += (await EnsureLanguageIsActiveAsync(messageTokenProvider, languageId, store.Id)).UniqueSeoCode + "/";

            //collect product data
            var productDataList = new List<ProductTableModel>();
            // The unmodified store URL, without the language segment or the https change, is kept
            // as the location for picture URLs.
            var storeURLRaw = store.Url;
            if (store.SslEnabled && !storeURL.StartsWith("https"))
                storeURL = storeURL.Replace("http", "https");
            // A non-positive picture size setting falls back to 75.
            var picSize = campaignSettings.ProductPictureSize;
            if (picSize <= 0)
                picSize = 75;

            foreach (var product in products)
            {
                //get the first product picture
                var picture = (await pictureService.GetPicturesByProductIdAsync(product.Id, 1)).FirstOrDefault();
                // The product link is the adjusted store URL followed directly by the product's SE
                // name, so storeURL must end with a slash for the link to be well formed.
                var productSEURL = $"{storeURL}{await urlRecordService.GetSeNameAsync(product, languageId, true, true)}";
                var productData = new ProductTableModel
                {
                    Id = product.Id,
                    Name = await localizationService.GetLocalizedAsync(product, p => p.Name, languageId),
                    SeoUrl = productSEURL,
                    ReviewUrl = productSEURL + "#Reviews",
                };
                // ProductName and ProductSeName duplicate Name and the full product URL,
                // presumably so templates using either property name see the same values.
                productData.ProductName = productData.Name;
                productData.ProductSeName = productData.SeoUrl;

                //set picture URL
                if (picture is not null)
                    productData.PictureUrl = await pictureService.GetPictureUrlAsync(picture.Id, picSize, storeLocation: storeURLRaw);

                //prices
                if (!product.CustomerEntersPrice && !product.CallForPrice)
                {
                    // The price is asked for at quantity 1 and at int.MaxValue. The lower of each
                    // pair is kept, so a tier price that only applies to large quantities can
                    // lower the shown price.
                    var (productPriceWithDiscount, productDiscounts, _, _) = await priceCalculationService.GetFinalPriceAsync(product, customer, store, decimal.Zero, true, 1);
                    var (productPriceWithDiscountMax, productDiscountsMax, _, _) = await priceCalculationService.GetFinalPriceAsync(product, customer, store, decimal.Zero, true, int.MaxValue);
                    productPriceWithDiscount = Math.Min(productPriceWithDiscount, productPriceWithDiscountMax);
                    productDiscounts = Math.Min(productDiscounts, productDiscountsMax);


                    //try to convert prices from base currency into working currency
                    decimal finalPrice;
                    decimal finalDiscountedPrice;
                    decimal finalBasePrice;

                    // These defaults are overwritten in the try block. They are also reassigned in
                    // the catch block, so a tax failure shows the product's stored prices without
                    // tax.
                    var productOldPrice = product.OldPrice;
                    var productPrice = product.Price;
                    var productPriceWithReviews = product.Price;

                    try
                    {
                        // Only Item1 of each tax result is used. The three values feed the
                        // old-price, compared-price and displayed-price paths below.
                        productOldPrice = (await taxService.GetProductPriceAsync(product, product.OldPrice, customer)).Item1;
                        productPrice = (await taxService.GetProductPriceAsync(product, productPriceWithDiscount, customer)).Item1;
                        productPriceWithReviews = (await taxService.GetProductPriceAsync(product, productDiscounts, customer)).Item1;

                    }
                    catch
                    {
                        productOldPrice = product.OldPrice;
                        productPrice = product.Price;
                        productPriceWithReviews = product.Price;
                    }

                    // All three prices are converted from the primary store currency.
                    // finalBasePrice is what the Price column shows in both branches.
                    finalPrice = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(productOldPrice, currency);
                    finalDiscountedPrice = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(productPrice, currency);
                    finalBasePrice = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(productPriceWithReviews, currency);

                    //tier prices
                    var tierPrices = new List<TierPrice>();
                    // Tier prices count as special when there are more than one, or when the only
                    // one starts above quantity 1. A single tier at quantity 1 falls through to
                    // the normal price display.
                    tierPrices.AddRange(await productService.GetTierPricesAsync(product, customer, store));

                    //update product price if we have special prices (tier prices)
                    if ((tierPrices.Any() && (tierPrices.Count != 1 || tierPrices[0].Quantity > 1)))
                    {
                        // With special prices, no old price is shown. Price becomes the localized
                        // "Campaign.Products.SpecialPrice" text with the formatted price inserted
                        // as its {0}.
                        productData.OldPrice = null;
                        var resource = await localizationService.GetResourceAsync("Campaign.Products.SpecialPrice", languageId, true, string.Empty, false);
                        productData.Price = string.Format(resource, await priceFormatter.FormatPriceAsync(finalBasePrice, true, currency));
                    }
                    else
                    {
                        // A value of 0 means no old price. The second check below overrides the
                        // first. For example, if productPrice is 80, productOldPrice is 100 and
                        // productPriceWithReviews is 80, only the first check matches, so the
                        // converted 100 is shown as OldPrice. If productPriceWithReviews differed
                        // from 80, the converted 80 would be shown instead.
                        var priceWithDiscount = 0.0M;

                        //there is an old price, show it
                        if (productPrice != productOldPrice && productOldPrice > 0)
                            priceWithDiscount = finalPrice;

                        //the price differs from the final price, show it as the old one
                        if (productPrice != productPriceWithReviews)
                            priceWithDiscount = finalDiscountedPrice;

                        // Only a positive amount produces an OldPrice. Otherwise OldPrice keeps
                        // its previous value.
                        if (priceWithDiscount > 0)
                        {
                            productData.OldPrice = await priceFormatter.FormatPriceAsync(priceWithDiscount, true, currency);
                        }
                        productData.Price = await priceFormatter.FormatPriceAsync(finalBasePrice, true, currency);
                    }
                    // Rental products get the rental-period formatting on both strings. This runs
                    // after either branch, so it also applies to the special-price text.
                    if (product.IsRental)
                    {
                        productData.OldPrice = await priceFormatter.FormatRentalProductPeriodAsync(product, productData.OldPrice);
                        productData.Price = await priceFormatter.FormatRentalProductPeriodAsync(product, productData.Price);
                    }
                }

                //reviews
                {
                    // The reviews block runs for every product, including customer-entered or
                    // call-for-price products whose prices were skipped above.
                    productData.ShowProductReviewsPerStore = catalogSettings.ShowProductReviewsPerStore;
                    // A store Id of 0 counts approved reviews from all stores. The given storeId
                    // is used only when reviews are kept per store.
                    var productReviews = await productReviewService.GetAllProductReviewsAsync(approved: true, productId: product.Id, storeId: catalogSettings.ShowProductReviewsPerStore ? storeId : 0);
                    // With no approved reviews, both RatingSum and TotalReviews are 0.
                    productData.RatingSum = productReviews.Sum(pr => pr.Rating);
                    productData.TotalReviews = productReviews.Count;
                }

                productDataList.Add(productData);
            }

            // The view path is EmailTemplateDefaults.ViewPath, an underscore, the template name
            // and ".cshtml". For example, template "Grid" gives ViewPath + "_Grid.cshtml".
            var templateUrl = $"{EmailTemplateDefaults.ViewPath}_{template}.cshtml";

            var viewRenderService = EngineContext.Current.Resolve<IViewRenderService>();

            try
            {
                // The whole list is passed as the view model, so the view must accept a list of
                // ProductTableModel.
                return await viewRenderService.RenderToStringAsync(templateUrl, productDataList);
            }
            catch (Exception ex)
            {
                // A rendering failure is logged and its message is returned in place of the HTML,
                // so the error text ends up in the message body rather than being thrown.
                await EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>().ErrorAsync("CampaignTemplateProductsError", ex);
                return $"CampaignTemplateProductsError: {ex.Message}";
            }
        }
    }
}

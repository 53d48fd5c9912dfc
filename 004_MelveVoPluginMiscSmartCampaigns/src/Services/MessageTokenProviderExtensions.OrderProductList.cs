/*
 * Renders an HTML product list for the items of an order by building one ProductTableModel per
 * order item and passing the whole list to a file-based view. The store, the customer and the
 * order's currency are looked up first, and if any of them is missing the call returns an empty
 * string. Each row gets a localized name, a product link built on the store URL (with a language
 * segment and https when configured), the first picture, an optional download link, tax- and
 * currency-adjusted prices and an approved-review summary. If rendering fails, the error is logged
 * and its message is returned in place of the list.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    /// <summary>
    /// Represents a message token provider extensions
    /// </summary>
    public static partial class MessageTokenProviderExtensions
    {
        /// <summary>
        /// Gets the html product list by specifice order
        /// </summary>
        /// <param name="messageTokenProvider">Message token provider</param>
        /// <param name="order">Order</param>
        /// <param name="orderItems">Order items</param>
        /// <param name="template">Table template</param>
        /// <returns>Table content</returns>
        public static async Task<string> ProductList(this IMessageTokenProvider messageTokenProvider, Order order,
            IList<OrderItem> orderItems, string template)
        {
            //Get store
            var store = await EngineContext.Current.Resolve<IStoreService>().GetStoreByIdAsync(order.StoreId);
            // Without a store there is no link base and no per-store settings, so no list is
            // produced.
            if (store == null)
                return "";
            //Get customer
            var customer = await EngineContext.Current.Resolve<ICustomerService>().GetCustomerByIdAsync(order.CustomerId);
            // The customer drives the price calculation and tax below, so a missing customer also
            // yields an empty list.
            if (customer == null)
                return "";
            var currencyService = EngineContext.Current.Resolve<Nop.Services.Directory.ICurrencyService>();
            // Prices are shown in the currency the order was placed in, looked up by the code
            // stored on the order; an unknown code yields an empty list.
            var customerCurrency = await currencyService.GetCurrencyByCodeAsync(order.CustomerCurrencyCode);
            if (customerCurrency == null)
                return "";

            // storeUrl is the base for product and review links and may gain a language segment
            // and https below; the unmodified store URL is kept separately for picture URLs.
            var storeUrl = store.Url;

            #region Load Services

            var orderService = EngineContext.Current.Resolve<IOrderService>();
            var productService = EngineContext.Current.Resolve<IProductService>();
            var productReviewService = EngineContext.Current.Resolve<IProductReviewService>();
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var pictureService = EngineContext.Current.Resolve<Nop.Services.Media.IPictureService>();
            var localizationService = EngineContext.Current.Resolve<Nop.Services.Localization.ILocalizationService>();
            var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
            // All three settings objects are loaded for the order's store, so a multi-store
            // install uses that store's values rather than those of the current request.
            var localizationSettings = await settingService.LoadSettingAsync<LocalizationSettings>(store.Id);
            var catalogSettings = await settingService.LoadSettingAsync<CatalogSettings>(store.Id);
            var smartCampaignSettings = await settingService.LoadSettingAsync<SmartCampaignSettings>(store.Id);
            var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
            var priceCalculationService = EngineContext.Current.Resolve<IPriceCalculationService>();
            var taxService = EngineContext.Current.Resolve<Nop.Services.Tax.ITaxService>();

            #endregion

            #region Get Language Id

            // Links and localized names use the language saved on the order, not the customer's
            // present language.
            int languageId = order.CustomerLanguageId;

            if (localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
            {
                // With SEO-friendly language URLs, the SEO code of the language returned by
                // EnsureLanguageIsActiveAsync becomes a path segment; for example, a store URL
                // ending in / with code en becomes that URL followed by en/.
                var currentLanguage = await MessageTokenProviderExtensions.EnsureLanguageIsActiveAsync(messageTokenProvider, languageId, store.Id);
                storeUrl = storeUrl + currentLanguage.UniqueSeoCode + "/";
            }

            #endregion

            var data = new List<ProductTableModel>();
            // current keeps the store URL as configured, without the language segment or the https
            // rewrite, and is the store location passed for picture URLs.
            var current = store.Url;
            if (store.SslEnabled && !storeUrl.StartsWith("https://"))
                storeUrl = storeUrl.Replace("http://", "https://");

            var productPictureSize = smartCampaignSettings.ProductPictureSize;
            // A zero or negative configured picture size falls back to 75.
            if (productPictureSize <= 0)
                productPictureSize = 75;

            foreach (var item in orderItems)
            {
                // Get Item List Information

                var product = await productService.GetProductByIdAsync(item.ProductId);
                // Only the first picture of the product is requested (page size 1); when there is
                // none, the row gets no PictureUrl.
                var picture = (await pictureService.GetPicturesByProductIdAsync(product.Id, 1)).FirstOrDefault();
                // The product link is the link base followed directly by the product's SE name in
                // the order language, and the review link appends a query that selects the first
                // reviews page.
                var seoUrl = string.Format("{0}{1}", storeUrl, await urlRecordService.GetSeNameAsync(product, languageId));

                var tableRow = new ProductTableModel
                {
                    Id = product.Id,
                    Name = await localizationService.GetLocalizedAsync(product, o => o.Name, languageId),
                    SeoUrl = seoUrl,
                    ReviewUrl = seoUrl + "?ReviewsPageNumber=1",
                    LanguageId = languageId
                };

                // ProductName mirrors Name and ProductSeName mirrors the full SEO URL, so
                // templates reading either field get the same values.
                tableRow.ProductName = tableRow.Name;
                tableRow.ProductSeName = tableRow.SeoUrl;

                if (picture != null)
                {
                    // The picture URL is requested at the configured size and built against the
                    // unmodified store URL.
                    tableRow.PictureUrl = await pictureService.GetPictureUrlAsync(picture.Id, productPictureSize, true, current);
                }

                // A download link is added only when the order service allows a download for this
                // item; the link carries the order item GUID, not its numeric id.
                if (await orderService.IsDownloadAllowedAsync(item))
                    tableRow.DownloadUrl = GetUrl(store, "download/getdownload",
                        new { orderItemId = item.OrderItemGuid });

                #region Get Pricing

                // Products whose price the customer enters, or that are call-for-price, get no
                // price fields at all.
                if (!product.CustomerEntersPrice && !product.CallForPrice)
                {
                    // The price is computed for quantity 1 and for int.MaxValue, so tier prices
                    // for large quantities count, and the lower value of each of the first two
                    // tuple elements is kept. Example: first elements 20 and 18 with final prices
                    // 15 and 12 keep 18 and 12.
                    var (minOrderPriceDiscount, minOrderFinalPrice, _, _) = await priceCalculationService.GetFinalPriceAsync(product, customer, store, decimal.Zero, true, 1);
                    var (maxOrderPriceDiscount, maxOrderFinalPrice, _, _) = await priceCalculationService.GetFinalPriceAsync(product, customer, store, decimal.Zero, true, int.MaxValue);

                    minOrderPriceDiscount = minOrderPriceDiscount < maxOrderPriceDiscount ? minOrderPriceDiscount : maxOrderPriceDiscount;
                    minOrderFinalPrice = minOrderFinalPrice < maxOrderFinalPrice ? minOrderFinalPrice : maxOrderFinalPrice;

                    decimal productPrice, specialPrice, productFinalPrice;

                    // The untaxed catalog values are set first, so the variables always hold a
                    // value before the tax calls.
                    productPrice = product.OldPrice;
                    specialPrice = product.Price;
                    productFinalPrice = product.Price;

                    try
                    {
                        (productPrice, _) = await taxService.GetProductPriceAsync(product, product.OldPrice, customer);
                        (specialPrice, _) = await taxService.GetProductPriceAsync(product, minOrderPriceDiscount, customer);
                        (productFinalPrice, _) = await taxService.GetProductPriceAsync(product, minOrderFinalPrice, customer);
                    }
                    catch
                    {
                        // If any tax call throws, all three values go back to the untaxed catalog
                        // prices, so a failure on the second or third call cannot leave a mix of
                        // taxed and untaxed values.
                        productPrice = product.OldPrice;
                        specialPrice = product.Price;
                        productFinalPrice = product.Price;
                    }

                    // The tax-adjusted amounts are in the primary store currency and are converted
                    // into the order's currency here, before formatting.
                    var priceTextBase = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(productPrice, customerCurrency);
                    var priceText = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(specialPrice, customerCurrency);
                    var priceSpecial = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(productFinalPrice, customerCurrency);

                    var prices = new List<TierPrice>();
                    prices.AddRange(await productService.GetTierPricesAsync(product, customer, store));

                    // A range is shown when there are several tier prices, or a single tier that
                    // starts above quantity 1. In that case no old price is shown, and the price
                    // is the localized Products.PriceRangeFrom format filled with the lowest final
                    // price.
                    if (prices.Any() && (prices.Count != 1 || prices[0].Quantity > 1))
                    {
                        tableRow.OldPrice = null;
                        var priceFormat = await localizationService.GetResourceAsync("Products.PriceRangeFrom", languageId, true, "", false);
                        var priceValue = await priceFormatter.FormatPriceAsync(priceSpecial, true, customerCurrency);
                        tableRow.Price = string.Format(priceFormat, priceValue);
                    }
                    else
                    {
                        // The old price starts as the converted catalog old price when that is
                        // positive and differs from the first price value; if the first value also
                        // differs from the final price, it takes over. Example: old 30, first
                        // value 25 and final 20 give an old price of 25 beside a price of 20.
                        decimal? oldPrice = default(decimal?);
                        if (specialPrice != productPrice && productPrice > decimal.Zero)
                            oldPrice = priceTextBase;
                        if (specialPrice != productFinalPrice)
                            oldPrice = priceText;

                        // When the old price is null or not positive, OldPrice is not assigned, so
                        // only the price is shown.
                        if (oldPrice > decimal.Zero)
                        {
                            tableRow.OldPrice = await priceFormatter.FormatPriceAsync(oldPrice.Value, true, customerCurrency);
                        }

                        tableRow.Price = await priceFormatter.FormatPriceAsync(priceSpecial, true, customerCurrency);
                    }

                    if (product.IsRental)
                    {
                        // Rental products get the rental period text applied to both the old price
                        // string and the price string.
                        tableRow.OldPrice = await priceFormatter.FormatRentalProductPeriodAsync(product, tableRow.OldPrice);
                        tableRow.Price = await priceFormatter.FormatRentalProductPeriodAsync(product, tableRow.Price);
                    }
                }

                #endregion

                #region Get Review Sum

                {
                    tableRow.ShowProductReviewsPerStore = catalogSettings.ShowProductReviewsPerStore;
                    // Reviews are limited to this store only when ShowProductReviewsPerStore is
                    // set; otherwise store id 0 is passed. RatingSum adds up every returned
                    // rating, and TotalReviews counts the reviews flagged as approved.
                    var productReviews = await productReviewService.GetAllProductReviewsAsync(approved: true, storeId: catalogSettings.ShowProductReviewsPerStore ? store.Id : 0, productId: product.Id);
                    tableRow.RatingSum = productReviews.Sum(pr => pr.Rating);
                    tableRow.TotalReviews = productReviews.Count(pr => pr.IsApproved);
                }

                #endregion

                data.Add(tableRow);
            }

            //Generate table
            var complete_template = string.Format("File://{0}", template);
            var viewRenderService = EngineContext.Current.Resolve<IViewRenderService>();
            try
            {
                var source = await viewRenderService.RenderToStringAsync(complete_template, data);
                return source;
            }
            catch (Exception ex)
            {
                // A rendering error is logged, and its message is returned as the list text, so
                // the exception does not propagate to the caller.
                await EngineContext.Current.Resolve<ILogger>().ErrorAsync("Error: Smart Campaign Product List Token", ex);
                return "Error: " + ex.Message;
            }
        }
    }
}

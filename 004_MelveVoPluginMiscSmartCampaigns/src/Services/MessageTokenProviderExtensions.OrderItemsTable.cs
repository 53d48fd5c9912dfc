/*
 * Renders an order's line items as an HTML table with an inline script and a JSON data block,
 * returned as one string for a campaign message. It runs in three passes that share one list of
 * row models. The first pass builds a row per order item, with thumbnail, name, quantity and
 * formatted tax-inclusive prices. The second pass adds previous, unit and line prices, reviews,
 * SKU and tier-price text, each only when its campaign setting is on. The third pass writes header
 * and body cells gated by the same display flags in the same order, then appends the
 * detail-loading script and the serialized rows.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using Newtonsoft.Json;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Web.Framework.Mvc.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public static partial class MessageTokenProviderExtensions
    {
        /// <summary>
        /// Services and settings are resolved from the engine container per call rather than
        /// injected, and settings are loaded for the order's store. The token provider and template
        /// arguments are not read in this body.
        /// </summary>
        public static async Task<string> BuildOrderItemsTableAsync(this IMessageTokenProvider messageTokenProvider, Order order, IList<OrderItem> orderItems, string template)
        {
            var builder = new StringBuilder();

            // The store and customer found here are passed to every price calculation below; a
            // missing customer reaches those calls as null.
            var store = await EngineContext.Current.Resolve<IStoreService>().GetStoreByIdAsync(order.StoreId);
            var customerService = EngineContext.Current.Resolve<ICustomerService>();
            var customer = await customerService.GetCustomerByIdAsync(order.CustomerId);
            var currencyService = EngineContext.Current.Resolve<ICurrencyService>();
            // The currency is looked up from the order's customer currency code and is used only
            // when formatting tier prices.
            var currency = await currencyService.GetCurrencyByCodeAsync(order.CustomerCurrencyCode);
            // The order's language is the starting choice. A customer's language replaces it, and
            // an unpublished or missing result falls back to the default admin language.
            var language = await EngineContext.Current.Resolve<ILanguageService>().GetLanguageByIdAsync(order.CustomerLanguageId);
            var orderService = EngineContext.Current.Resolve<IOrderService>();
            var productService = EngineContext.Current.Resolve<IProductService>();
            var productReviewService = EngineContext.Current.Resolve<IProductReviewService>();
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var pictureService = EngineContext.Current.Resolve<IPictureService>();
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
            // These three settings objects are loaded for the order's store, so a multi-store
            // setup gets that store's display flags and thumbnail size.
            var localizationSettings = await settingService.LoadSettingAsync<LocalizationSettings>(order.StoreId);
            var catalogSettings = await settingService.LoadSettingAsync<CatalogSettings>(order.StoreId);
            var _smartCampaignSettings = await settingService.LoadSettingAsync<SmartCampaignSettings>(order.StoreId);
            var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
            var priceCalculationService = EngineContext.Current.Resolve<IPriceCalculationService>();
            var taxService = EngineContext.Current.Resolve<ITaxService>();

            int priceIncl = 0;

            if (customer != null)
            {
                // A null customer LanguageId is turned into 0 before lookup. The replacement is
                // then vetted by the published check below.
                language = await EngineContext.Current.Resolve<ILanguageService>().GetLanguageByIdAsync(customer.LanguageId != null ? Convert.ToInt32(customer.LanguageId) : 0);
            }

            // Localized tier-price text reads language.Id, so this fallback keeps the language
            // usable even when neither the order's nor the customer's language is published.
            if (language == null || !language.Published)
            {
                language = await EngineContext.Current.Resolve<ILanguageService>().GetLanguageByIdAsync(localizationSettings.DefaultAdminLanguageId);
            }


            // Rows are collected first, so the header can be written once and the rows reused for
            // the body cells and the JSON block.
            IList<ProductTableModel> tableItems = new List<ProductTableModel>();

            foreach (var orderItem in orderItems)
            {
                // A missing or deleted product is replaced by an unsaved stub whose only value is
                // the localized "Products.Deleted" name. Its Id stays at the type's default, so
                // later lookups by that id run against the stub's id.
                var product = await productService.GetProductByIdAsync(orderItem.ProductId);
                if (product == null || product.Deleted)
                {
                    product = new Product { Name = await localizationService.GetResourceAsync("Products.Deleted") };
                }

                // Only one picture is requested per product, and its URL is built at the
                // campaign's thumbnail size. Without a picture the thumbnail is an empty string.
                var picture = product != null ? (await pictureService.GetPicturesByProductIdAsync(product.Id, 1)).FirstOrDefault() : null;
                string pictureThumbnailUrl = picture != null ? (await pictureService.GetPictureUrlAsync(picture, _smartCampaignSettings.PictureThumbnailSize)).Url : string.Empty;

                // Price and PriceLine hold the order's stored tax-inclusive unit and line totals.
                // The Unit Price and Sub-Total cells read UnitPrice and LinePrice instead, which
                // are assigned only in the previous-price branch below.
                var model = new ProductTableModel
                {
                    Thumbnail = product != null && picture != null ? pictureThumbnailUrl : "",
                    Price = await priceFormatter.FormatPriceAsync(orderItem.UnitPriceInclTax),
                    Name = product != null ? product.Name : null,
                    ProductId = product?.Id,
                    Quantity = Convert.ToString(orderItem.Quantity),
                    PriceLine = await priceFormatter.FormatPriceAsync(orderItem.PriceInclTax)
                };
                tableItems.Add(model);
            }

            // Second pass: each row's product is fetched again by its stored id, and a stub with
            // that id stands in when it cannot be found.
            foreach (var item in tableItems)
            {
                var priceProduct = await productService.GetProductByIdAsync(Convert.ToInt32(item.ProductId)) ?? new Product { Id = Convert.ToInt32(item.ProductId) };
                (decimal oldPrice, decimal finalPrice, decimal discount, _) = await priceCalculationService.GetFinalPriceAsync(priceProduct, customer, store, includeDiscounts: false);
                // The previous-price branch runs only when an undiscounted price exists and
                // differs from the final price. For example, 100 against 80 qualifies, while 80
                // against 80 skips it and leaves OldPrice, UnitPrice and LinePrice unassigned.
                if (_smartCampaignSettings.ShowPrevPrice && ((oldPrice > decimal.Zero) && (oldPrice != finalPrice)))
                {
                    // With DisplayTierPricesWithDiscounts on, the old price is taxed as
                    // price-excluding-tax. Otherwise the next block uses the campaign's
                    // PriceIncludingTax flag; the two conditions exclude each other.
                    if (catalogSettings.DisplayTierPricesWithDiscounts)
                    {
                        (decimal priceBase, decimal taxRatee) = await taxService.GetProductPriceAsync(new Product { Id = Convert.ToInt32(item.ProductId) }, oldPrice, false, customer);
                        item.OldPrice = await priceFormatter.FormatPriceAsync(priceBase, true, false);
                    }
                    if ((finalPrice != oldPrice) && (finalPrice >= decimal.Zero) && !catalogSettings.DisplayTierPricesWithDiscounts)
                    {
                        (decimal priceBase, _) = await taxService.GetProductPriceAsync(new Product { Id = Convert.ToInt32(item.ProductId) }, oldPrice, _smartCampaignSettings.PriceIncludingTax, customer);
                        item.OldPrice = await priceFormatter.FormatPriceAsync(priceBase, true, false);
                    }
                    (decimal unitPrice, decimal taxRate) = await taxService.GetProductPriceAsync(new Product { Id = Convert.ToInt32(item.ProductId) }, (finalPrice + (discount * _smartCampaignSettings.DiscountSize)), false, customer);
                    // The unit price passed to tax is finalPrice plus discount scaled by
                    // DiscountSize. For example, finalPrice 80, discount 10 and DiscountSize 0.5
                    // give 85 before tax.
                    item.UnitPrice = await priceFormatter.FormatPriceAsync(unitPrice, true, false);
                    (decimal priceLine, decimal taxRateOne) = await taxService.GetProductPriceAsync(new Product { Id = Convert.ToInt32(item.ProductId) }, (finalPrice + (discount * _smartCampaignSettings.DiscountSize)) * Convert.ToInt32(item.Quantity), false, customer);
                    // The line price multiplies that same adjusted unit price by the row quantity
                    // parsed back from its string, so 85 at quantity 3 becomes 255 before tax.
                    item.LinePrice = await priceFormatter.FormatPriceAsync(priceLine, true, false);
                }
                // Approved reviews for the product are concatenated into one string, each one
                // preceded by the style text.
                if (_smartCampaignSettings.ShowProductReviews)
                {
                    var productReviews = await productReviewService.GetAllProductReviewsAsync(productId: Convert.ToInt32(item.ProductId), approved: true);
                    if ((productReviews.Count > 0) && (_smartCampaignSettings.ShowProductReviews))
                    {
                        foreach (var review in productReviews)
                        {
                            // The style text is joined into the review string as plain characters,
                            // not as an attribute. The Reviews cell HTML-encodes the whole string
                            // later.
                            var styleString = "border: 0px solid #EEEEEE; text-align: left;";
                            item.Reviews = item.Reviews == null ? styleString + review.ReviewText.ToString().Trim() : item.Reviews.ToString() + styleString + review.ReviewText.ToString().Trim();
                        }
                    }
                }
                // The product is reloaded by its id for the SKU, and the SKU stays unset when no
                // product is found.
                if (_smartCampaignSettings.ShowSKU)
                {
                    var product = await productService.GetProductByIdAsync((int)item.ProductId);
                    if (product != null)
                        item.SKU = product.Sku;
                }
                // Tier text is built only when both the campaign flag and the catalog's
                // ShowTierPrices setting are on.
                if (_smartCampaignSettings.ShowTierPrices)
                {
                    var product = await productService.GetProductByIdAsync((int)item.ProductId);
                    if (catalogSettings.ShowTierPrices && (product != null))
                    {
                        // The list starts with a synthetic entry carrying the product's final
                        // price, so the product's base price is listed ahead of its stored tier
                        // prices.
                        var tierPrices = new List<TierPrice> { new TierPrice { Price = (await priceCalculationService.GetFinalPriceAsync(product, customer, store)).Item2 } };
                        tierPrices.AddRange(await productService.GetTierPricesAsync(product, customer, store));
                        var actualTierPrices = new List<TierPrice>();
                        // Entries are kept only if they have started, have not ended, and belong
                        // to all stores (StoreId 0) or to the order's store.
                        foreach (var price in tierPrices)
                        {
                            if (price.StartDateTimeUtc.HasValue && price.StartDateTimeUtc.Value > DateTime.UtcNow)
                                continue;
                            if (price.EndDateTimeUtc.HasValue && price.EndDateTimeUtc.Value < DateTime.UtcNow)
                                continue;
                            if (price.StoreId > 0 && price.StoreId != order.StoreId)
                                continue;
                            // Role-restricted entries are checked against the customer's roles.
                            // When there is no customer, the check is skipped and the entry is
                            // kept.
                            if (price.CustomerRoleId.HasValue && customer != null)
                            {
                                var customerRoleIds = await customerService.GetCustomerRoleIdsAsync(customer);
                                if (!customerRoleIds.Contains(price.CustomerRoleId.Value))
                                    continue;
                            }
                            actualTierPrices.Add(price);
                        }
                        if (actualTierPrices.Any())
                        {
                            // The "From quantity" wording is used when more than one entry
                            // survives, or when the ordered quantity exceeds the first entry's
                            // quantity.
                            var displayFromQuantity = actualTierPrices.Count > 1 || Convert.ToInt32(item.Quantity) > actualTierPrices.First().Quantity;
                            // Without "From" wording the text starts with the literal "Tier", and
                            // each resource template is appended directly after it.
                            var text = displayFromQuantity ? string.Empty : "Tier";
                            foreach (var tierPrice in actualTierPrices)
                            {
                                (decimal finalPriceBase, _) = await taxService.GetProductPriceAsync(product, (await priceCalculationService.GetFinalPriceAsync(product, customer, store, quantity: tierPrice.Quantity)).Item2, false, customer);
                                // Each tier's final price at that quantity is taxed as excluding
                                // tax, converted with the order's stored currency rate, and
                                // formatted in the customer currency.
                                var price = await priceFormatter.FormatPriceAsync(currencyService.ConvertCurrency(finalPriceBase, order.CurrencyRate), true, currency);
                                text += displayFromQuantity
                                    ? await localizationService.GetResourceAsync("Products.TierPrices.For.FromQuantity", language.Id, defaultValue: "From {0} {1} for {2}")
                                    : await localizationService.GetResourceAsync("Products.TierPrices.For.WithoutQuantity", language.Id, defaultValue: "for {2}");
                                // Each pass appends one template and formats the whole accumulated
                                // text. Earlier segments have already had their placeholders
                                // replaced, so only the new one takes quantity {0}, localized name
                                // {1} and price {2}.
                                text = string.Format(text,
                                    tierPrice.Quantity.ToString(),
                                    product != null ? await localizationService.GetLocalizedAsync(product, x => x.Name, language.Id) : null,
                                    price);
                                text += "<br />";
                            }
                            // The trailing six characters are the last "<br />", so a two-tier
                            // result reads "Tier:<br />first line<br />second line".
                            item.TierPrices = "Tier:<br />" + text.Substring(0, text.Length - 6);
                        }
                    }
                }
            }

            // Header cells follow a fixed order, and each is gated by the same flag that gates the
            // matching body cell below. Changing one order without the other misaligns the
            // columns.
            builder.Append("<table class=\"table table-striped\" width=\"100%\" style=\"color: #737373; border: 0px solid #EEEEEE;\"> <thead>");
            builder.Append("<tr style=\"background-color: #EEEEEE; text-align:left\">");

            if (_smartCampaignSettings.ShowProductImages) builder.Append("<th class=\"align-right\" scope=\"col\" width=\"120\" style=\"border:0px solid #EEEEEE; color:#96588a; \"></th>");
            if (_smartCampaignSettings.ShowProductNames) builder.Append("<th class=\"align-right\" scope=\"col\" style=\"width:200px; border:0px solid #EEEEEE; color:#96588a; \">Name</th>");
            if (_smartCampaignSettings.ShowPrevPrice) builder.Append("<th class=\"align-right\" scope=\"col\" style=\"border:0px solid #EEEEEE; color:#96588a;\">Old Price</th>");
            if (_smartCampaignSettings.ShowUnitPrice) builder.Append("<th class=\"align-right\" scope=\"col\" style=\"border:0px solid #EEEEEE; color:#96588a;\">Unit Price</th>");
            if (_smartCampaignSettings.ShowDescription) builder.Append("<th class=\"align-right\" scope=\"col\" width=\"10%\" style=\"border:0px solid #EEEEEE; color:#96588a;\">Info</tH>");
            if (_smartCampaignSettings.ShowSKU) builder.Append("<th class=\"align-right\" scope=\"col\" style=\"border:0px solid #EEEEEE; color:#96588a; \">SKU</th>");
            if (_smartCampaignSettings.ShowTierPrices) builder.Append("<th class=\"align-right\" scope=\"col\" style=\"border:0px solid #EEEEEE; color:#96588a \">Tier Prices</th>");
            if (_smartCampaignSettings.ShowProductReviews) builder.Append("<th class=\"align-right\" width=\"15%\" scope=\"col\" style=\"width: 200px; border: 0px solid #EEEEEE; color:#96588a \">Reviews</th>");
            if (_smartCampaignSettings.ShowProductQuantity) builder.Append("<th class=\"align-right\" scope=\"col\" style=\"border:0px solid #EEEEEE; color:#96588a;\">Qty</th>");
            if (_smartCampaignSettings.ShowProductPrice) builder.Append("<th class=\"align-right\" scope=\"col\" style=\"border:0px solid #EEEEEE; color:#96588a; \">Sub-Total</th>");
            builder.Append("</tr></thead>");

            // Each row is opened with its own tbody element, and a single closing tag follows the
            // loop.
            foreach (var item in tableItems)
            {
                builder.Append("<tbody>");
                builder.Append("<tr style=\"text-align:left\" >");
                // The thumbnail URL is inserted into src without encoding. An empty URL shows the
                // "No Image!" alt text.
                if (_smartCampaignSettings.ShowProductImages)
                    builder.Append("<td class=\"align-right\" style=\"padding:0.6em 0.4em;border-top:1px solid #EEEEEE;\">" + $"<img class=\"Aligncenter\" alt=\"No Image!\" src=\"{item.Thumbnail}\"" + ">" + "</img>" + "</td>");
                if (_smartCampaignSettings.ShowProductNames)
                {
                    // The name is HTML-encoded both as plain text and inside the link. The link
                    // URL comes from the product's SEO name through the generic product route.
                    string? urlTitle = WebUtility.HtmlEncode(item.Name);
                    if (_smartCampaignSettings.CreateLinksOnProducts)
                    {
                        var productUrl = item.ProductId.HasValue ? await EngineContext.Current.Resolve<INopUrlHelper>().RouteGenericUrlAsync<Product>(new { SeName = await urlRecordService.GetSeNameAsync(item.ProductId.Value, nameof(Product)) }) : string.Empty;
                        urlTitle = $"<a style=\"text-align:left; color:#0069d9\" href=\"{WebUtility.HtmlEncode(productUrl)}\">{WebUtility.HtmlEncode(item.Name)}</a>";
                    }
                    builder.Append("<td class=\"align-right\" style=\"padding:0.6em 0.4em;border-top:1px solid#EEEEEE;\">" + $"" + urlTitle + "</td>");
                }
                // OldPrice, UnitPrice and TierPrices are inserted unencoded. They hold formatter
                // output or built markup, and tier text relies on its line breaks staying as tags.
                if (_smartCampaignSettings.ShowPrevPrice) builder.Append("<td class=\"align-right\" style=\"text-align:left;padding:0.6em 0.4em;border-top:1px solid#EEEEEE;\">" + item.OldPrice + "</td>");
                if (_smartCampaignSettings.ShowUnitPrice) builder.Append("<td class=\"align-right\" style=\"text-align:left;padding:0.6em 0.4em;border-top:1px solid #EEEEEE;\">" + item.UnitPrice + "</td>");
                if (_smartCampaignSettings.ShowDescription)
                {
                    // The Details span carries the product id in a data attribute. The inline
                    // script reads it through jQuery's data('product-id') to load that product's
                    // details.
                    builder.Append("<td class=\"align-right\" style=\"text-align:left;padding:0.0em 0.0em;border-top:1px solid #EEEEEE;\">" + "<span class=\"k-button k-button-solid-warning btnopenDetail\" " + $"data-product-Id=\"{item.ProductId}\" " + ">Details</span>");

                    builder.Append("</td>");
                }
                if (_smartCampaignSettings.ShowSKU) builder.Append("<td class=\"align-right\" style=\"padding:0.6em 0.4em;border-top:1px solid #EEEEEE;\">" + WebUtility.HtmlEncode(item.SKU) + "</td>");
                if (_smartCampaignSettings.ShowTierPrices) builder.Append("<td class=\"align-right\" style=\"text-align:left;padding:0.6em 0.4em;border-top:1px solid #EEEEEE;\">" + item.TierPrices + "</td>");
                // Reviews are encoded as a whole and default to "No reviews yet" when no review
                // text was collected.
                if (_smartCampaignSettings.ShowProductReviews) builder.Append("<td class=\"align-right\" style=\"text-align:left;padding:0.6em 0.4em;border-top:1px solid #EEEEEE;\">" + WebUtility.HtmlEncode(item.Reviews ?? "No reviews yet") + "</td>");
                if (_smartCampaignSettings.ShowProductQuantity) builder.Append("<td class=\"align-right\" style=\"text-align:left;padding:0.6em 0.4em;border-top:1px solid #EEEEEE;\">" + item.Quantity + "</td>");
                if (_smartCampaignSettings.ShowProductPrice) builder.Append("<td class=\"align-right\" style=\"text-align:left;padding:0.6em 0.4em;border-top:1px solid #EEEEEE;\">" + item.LinePrice + "</td>");
                builder.Append("</tr>");
            }
            builder.Append("</tbody>");
            builder.Append("</table>");

            // This hidden container receives the HTML fetched by openProductDetail.
            builder.Append("<div id=\"divProductDetails\" style=\"display: none\">");
            builder.Append("</div>");

            // A script element with the non-executable type "x" is emitted here with no content.
            builder.Append(" <script id=\"ProductDetail\" type=\"x\"/>");

            // The emitted script defines openProductDetail, which issues a GET for the product's
            // detail markup and writes the response into the hidden details container.
            builder.Append(" <script type=\"text/javascript\">");
            builder.Append(" function openProductDetail(productId)");            
            builder.Append("{");
            builder.Append("                        var url = `${productId}`; ");
            builder.Append("                        let divTarget = document.getElementById('modalDialog').children[0];  ");
            builder.Append("                        $.ajax({ ");
            // The request path is root-relative, so it resolves against whatever host renders the
            // message.
            builder.Append("                          url: '/Admin/ProductDetail/GetAjaxData?productId=' + productId,");
            builder.Append("                          type: 'GET',            ");
            builder.Append("                          success: function (result) { ");
            builder.Append("                             let divTarget = document.getElementById('divProductDetails');");       
            builder.Append("  ");
            builder.Append("                            divTarget.innerHTML = result; ");
            builder.Append("                              ");
            builder.Append("                          }, ");
            builder.Append("                          failure: function (result) { ");
            builder.Append("                            alert('Failed to fetch data');  ");
            builder.Append("                          } ");
            builder.Append("                        }) ");
            builder.Append("                } ");
            // setup is called before its declaration; this works because function declarations are
            // hoisted within the script.
            builder.Append(" setup();");
            builder.Append("async function setup() { ");
            // setup awaits a dynamic import of jQuery from a CDN before binding handlers.
            builder.Append("const readline = await import('https://kendo.cdn.telerik.com/2023.3.1114/js/jquery.min.js'); ");
            // Each Details span gets a click handler that stops propagation and passes the parsed
            // product id to openProductDetail.
            builder.Append("        $('.btnopenDetail').on('click', function (event) ");
            builder.Append("         {");
            builder.Append("          event.stopPropagation(); ");
            builder.Append("            var productId = parseInt($(this).data('product-id')); ");
            builder.Append("          openProductDetail(productId);  ");
            builder.Append("        }) ");
            builder.Append("} ");
            builder.Append("</script>");

            // The rows are also emitted as JSON inside a non-executable script block, so client
            // code can read them without another request.
            builder.Append("<script id=\"tblProductsData\" type =\"x\">");
            builder.Append(JsonConvert.SerializeObject(tableItems, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }).ToString().Replace("\\u002F", "/"));
            builder.Append("</script>");

            // The result concatenates the table, the hidden container, both scripts and the JSON
            // block into one string.
            return builder.ToString();
        }
    }
}

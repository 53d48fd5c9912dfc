/*
 * Builds an HTML block for a shopping cart by turning each cart item into a ShoppingCartModel item
 * and rendering a plugin Razor view with that model. The single extension method resolves its
 * services from EngineContext on each call. It then loads the store, the customer of the first
 * cart item and a working currency, and returns an empty string if the cart is empty or any of
 * these is missing. Prices pass from the cart service through the tax service into the working
 * currency before formatting. A rendering failure is logged and returned as error text instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Html;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Common;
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
using Nop.Web.Models.Media;
using Nop.Web.Models.ShoppingCart;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    /// <summary>
    /// Provides templates and renders extended message tokens using the existing NopCommerce infrastructure.
    /// </summary>
    public static partial class MessageTokenProviderExtensions
    {
        /// <summary>
        /// The template argument names a view file under the plugin's Views/Template folder. The
        /// languageId drives localized names, resources and SE names, while storeId selects the
        /// store and the currency lookup.
        /// </summary>
        public static async Task<string> ShoppingCartToHtmlTable(this IMessageTokenProvider messageTokenProvider, IList<ShoppingCartItem> cart, int storeId, int languageId, string template)
        {
            // Returning early here also guarantees that cart.FirstOrDefault() below yields an item
            // rather than null.
            if (cart == null || !cart.Any())
                return string.Empty;

            //load the active store
            var store = await EngineContext.Current.Resolve<IStoreService>().GetStoreByIdAsync(storeId);
            // An unknown store ends the method because its Url is the base of every product link
            // built below.
            if (store == null)
                return string.Empty;

            //prepare the absolute URL
            var storeUrl = store.Url;
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var customerService = EngineContext.Current.Resolve<ICustomerService>();
            // Despite its name, this variable holds the whole LocalizationSettings object loaded
            // for this store, so per-store overrides of the language URL flag apply.
            var isSeoUrlsEnabled = await settingService.LoadSettingAsync<LocalizationSettings>(store.Id);
            if (isSeoUrlsEnabled.SeoFriendlyUrlsForLanguagesEnabled)
            {
                // The language code is appended only when the helper returns a language. A store
                // Url ending in "/" plus code "de" gives ".../de/", and each product's SE name is
                // then appended directly, so the store Url is expected to end with a slash.
                var currentLanguage = await EnsureLanguageIsActiveAsync(messageTokenProvider, languageId, store.Id);
                if (currentLanguage != null)
                    storeUrl += $"{currentLanguage.UniqueSeoCode}/";
            }

            //load the customer from the first item
            var customer = await customerService.GetCustomerByIdAsync(cart.FirstOrDefault().CustomerId);
            // This one customer is used for tax and currency on every item, so the cart is treated
            // as belonging to a single customer.
            if (customer == null)
                return string.Empty;

            // Resolve scoped dependencies once
            EngineContext.Current.Resolve<IProductAttributeParser>();
            // These services are resolved once before the loop, so every item reuses the same
            // instances.
            var productAttributeFormatter = EngineContext.Current.Resolve<IProductAttributeFormatter>();
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var shoppingCartSettings = EngineContext.Current.Resolve<ShoppingCartSettings>();
            var productService = EngineContext.Current.Resolve<IProductService>();
            var pictureService = EngineContext.Current.Resolve<IPictureService>();
            var urlRecordService = EngineContext.Current.Resolve<IUrlRecordService>();
            var taxService = EngineContext.Current.Resolve<ITaxService>();
            var currencyService = EngineContext.Current.Resolve<ICurrencyService>();
            var shoppingCartService = EngineContext.Current.Resolve<IShoppingCartService>();
            EngineContext.Current.Resolve<IGenericAttributeService>();
            var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
            var mediaSettings = EngineContext.Current.Resolve<MediaSettings>();

            //load currency
            var currency = await GetWorkingCurrencyAsync(customer, storeId);
            // Without a working currency no price could be converted, so nothing is rendered.
            if (currency == null)
                return string.Empty;

            //prepare shopping cart model
            var shoppingCartModel = new ShoppingCartModel();
            // Items whose product no longer exists are skipped, so the model can hold fewer items
            // than the cart, or none at all.
            foreach (var item in cart)
            {
                var product = await productService.GetProductByIdAsync(item.ProductId);
                if (product == null)
                    continue;

                // SKU and attribute text both come from the item's AttributesXml, so an attribute
                // combination shows its own SKU and chosen options.
                var sku = await productService.FormatSkuAsync(product, item.AttributesXml);
                var productName = await localizationService.GetLocalizedAsync(product, x => x.Name, languageId);
                var productSeName = await urlRecordService.GetSeNameAsync(product, languageId);
                var attributeInfo = await productAttributeFormatter.FormatAttributesAsync(product, item.AttributesXml);

                // ProductSeName receives a full absolute URL rather than a bare slug, so the view
                // can link to it directly.
                var cartitemModel = new ShoppingCartModel.ShoppingCartItemModel
                {
                    Id = item.Id,
                    Sku = sku,
                    ProductId = product.Id,
                    ProductName = productName,
                    ProductSeName = $"{storeUrl}{productSeName}",
                    Quantity = item.Quantity,
                    AttributeInfo = attributeInfo
                };

                //recurring info
                if (product.IsRecurring)
                    cartitemModel.RecurringInfo = string.Format(await localizationService.GetResourceAsync("RecurringInfoFormat", languageId),
                        product.RecurringCycleLength, await localizationService.GetLocalizedEnumAsync(product.RecurringCyclePeriod));

                //rental info
                if (product.IsRental)
                {
                    // A missing rental date becomes an empty string, so RentalInfoFormat still
                    // receives both arguments.
                    var rentalStartDate = item.RentalStartDateUtc.HasValue
                        ? productService.FormatRentalDate(product, item.RentalStartDateUtc.Value)
                        : string.Empty;
                    var rentalEndDate = item.RentalEndDateUtc.HasValue
                        ? productService.FormatRentalDate(product, item.RentalEndDateUtc.Value)
                        : string.Empty;
                    cartitemModel.RentalInfo = string.Format(await localizationService.GetResourceAsync("RentalInfoFormat", languageId),
                        rentalStartDate, rentalEndDate);
                }

                //unit price
                if (product.CallForPrice)
                    cartitemModel.UnitPrice = await localizationService.GetResourceAsync("Products.CallForPrice", languageId);
                else
                {
                    // The zero start value is the fallback when GetUnitPriceAsync throws. If only
                    // the tax step throws, the untaxed price is shown instead. For example, a unit
                    // price of 10 with a failing tax call shows 10, and a failing price call shows
                    // 0.
                    var unitPrice = decimal.Zero;
                    decimal unitPriceWithTax;
                    try
                    {
                        (unitPrice, _, _) = await shoppingCartService.GetUnitPriceAsync(item, true);
                        (unitPriceWithTax, _) = await taxService.GetProductPriceAsync(product, unitPrice, customer);
                    }
                    catch
                    {
                        unitPriceWithTax = unitPrice;
                    }

                    // Conversion to the working currency happens after tax, and the formatted
                    // price includes the currency.
                    var unitPriceInCurrency = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(unitPriceWithTax, currency);
                    cartitemModel.UnitPrice = await priceFormatter.FormatPriceAsync(unitPriceInCurrency, true, currency);
                }

                //subtotal and discount
                if (product.CallForPrice)
                    cartitemModel.SubTotal = await localizationService.GetResourceAsync("Products.CallForPrice", languageId);
                else
                {
                    // These defaults survive when GetSubTotalAsync throws: no maximum discounted
                    // quantity and a zero discount, so no discount line is shown.
                    int? maximumDiscountQty = null;
                    var discountAmount = decimal.Zero;
                    decimal subTotalWithTax;
                    var subTotal = decimal.Zero;
                    try
                    {
                        // The third tuple element is ignored. The subtotal, discount and maximum
                        // discounted quantity are copied out so they outlive the try block.
                        var (itemSubTotal, itemDiscountAmount, _, itemMaximumDiscountQty) = await shoppingCartService.GetSubTotalAsync(item, true);
                        maximumDiscountQty = itemMaximumDiscountQty;
                        subTotal = itemSubTotal;
                        discountAmount = itemDiscountAmount;
                        (subTotalWithTax, _) = await taxService.GetProductPriceAsync(product, subTotal, customer);
                    }
                    catch
                    {
                        // As with the unit price, a failed tax step falls back to the untaxed
                        // subtotal, or to zero if the subtotal itself failed.
                        subTotalWithTax = subTotal;
                    }

                    var subTotalInCurrency = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(subTotalWithTax, currency);
                    cartitemModel.SubTotal = await priceFormatter.FormatPriceAsync(subTotalInCurrency, true, currency);
                    cartitemModel.MaximumDiscountedQty = maximumDiscountQty;

                    // The discount goes through the same tax calculation as the subtotal so the
                    // two amounts are comparable. If that call throws, the empty catch keeps the
                    // untaxed amount.
                    if (discountAmount > decimal.Zero)
                    {
                        try
                        {
                            (discountAmount, _) = await taxService.GetProductPriceAsync(product, discountAmount, customer);
                        }
                        catch
                        {
                        }

                        // This check is repeated because the tax step can change the amount.
                        // Discount is set only for a positive result and otherwise stays unset.
                        if (discountAmount > decimal.Zero)
                        {
                            var discountInCurrency = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(discountAmount, currency);
                            cartitemModel.Discount = await priceFormatter.FormatPriceAsync(discountInCurrency, true, currency);
                        }
                    }
                }

                //product image
                if (shoppingCartSettings.ShowProductImagesOnShoppingCart)
                {
                    // The picture is chosen using the item's attributes at the cart thumbnail
                    // size. Its title and alternate text insert the localized product name into
                    // localized format strings.
                    var pictureSize = mediaSettings.CartThumbPictureSize;
                    var picture = await pictureService.GetProductPictureAsync(product, item.AttributesXml);
                    var pictureModel = new PictureModel
                    {
                        ImageUrl = (await pictureService.GetPictureUrlAsync(picture, pictureSize)).Url,
                        Title = string.Format(await localizationService.GetResourceAsync("Media.Product.ImageLinkTitleFormat.Cart", languageId), productName),
                        AlternateText = string.Format(await localizationService.GetResourceAsync("Media.Product.ImageAlternateTextFormat.Cart", languageId), productName)
                    };

                    cartitemModel.Picture = pictureModel;
                }

                shoppingCartModel.Items.Add(cartitemModel);
            }

            // Render the full email using Nop.Web View Engine
            var viewPath = $"~/Plugins/Misc.SmartCampaigns/Views/Template/{template}.cshtml";
            var renderService = EngineContext.Current.Resolve<IViewRenderService>();
            try
            {
                // The whole cart model is passed to the view, which alone decides the table
                // layout.
                return await renderService.RenderToStringAsync(viewPath, shoppingCartModel);
            }
            catch (Exception ex)
            {
                // The exception is logged and its message becomes the method's result, so the
                // error text appears where the table would have been.
                await EngineContext.Current.Resolve<Nop.Services.Logging.ILogger>().ErrorAsync("Error rendering cart view", ex);
                return $"Error rendering cart: {ex.Message}";
            }
        }
    }
}

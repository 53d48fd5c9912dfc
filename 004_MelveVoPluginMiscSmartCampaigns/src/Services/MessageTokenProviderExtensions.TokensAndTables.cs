/*
 * Extension methods on the message token provider that supply SmartCampaign token lists and fill
 * per-row HTML templates for products, order items and shopping cart items. Each table method
 * resolves its services from the engine container on every call. It then loops over the input
 * items, replaces the row's %...% tokens in a copy of the given template string, and concatenates
 * the filled copies in input order, so an empty list yields an empty string. Most substituted
 * values are HTML-encoded. A separate helper picks a language by falling back from the requested
 * one to the store's languages and then to any language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    /// <summary>
    /// Represents tokens for SmartCampaign
    /// </summary>
    public static partial class MessageTokenProviderExtensions
    {
        #region Product

        /// <summary>
        /// Gets a list of allowed (supported) message tokens for SmartCampaign
        /// </summary>
        /// <returns>List of allowed (supported) message tokens</returns>
        public static string[] GetListOfSmartCampaignAllowedTokens(this IMessageTokenProvider messageTokenProvider)
        {
            // A fresh array is built on every call, so callers may change the result without
            // affecting later calls. These tokens use the nested Order.BillingAddress.* naming,
            // unlike the flat Order.Billing* names in the order list below.
            return new List<string>
            {
                "%Customer.Email%",
                "%Customer.Username%",
                "%Customer.FullName%",            
                "%Order.CustomerFullName%",
                "%Order.CustomerPhoneNumber%",
                "%Order.CustomerVatNumber%",
                "%Order.Shipping%",
                "%Order.PaymentMethod%",
                "%Order.CustomValuesXml%",
                "%Order.BillingAddress.FirstName%",
                "%Order.BillingAddress.LastName%",
                "%Order.BillingAddress.PhoneNumber%",
                "%Order.BillingAddress.Email%",
                "%Order.BillingAddress.Company%",
                "%Order.BillingAddress.Address1%",
                "%Order.BillingAddress.Address2%",
                "%Order.BillingAddress.PostalCode%",
                "%Order.BillingAddress.City%",
                "%Order.BillingAddress.County%",
                "%Order.BillingAddress.StateProvince%",     
                "%ProductReview.Rating%",
                "%ProductReview.Title%",
                "%ProductReview.ReviewText%",
                "%ProductReview.IsApproved%",
                "%ProductReview.ProductName%",
                "%ProductReview.ProductSeName%"
            }.ToArray();
        }

        /// <summary>
        /// Gets a list of allowed (supported) message tokens for Order
        /// </summary>
        /// <returns>List of allowed (supported) message tokens</returns>
        public static string[] GetListOfOrderAllowedTokens(this IMessageTokenProvider messageTokenProvider)
        {
            // Flat billing and shipping token names. CustomerFullName, Shipping and PaymentMethod
            // also appear in the SmartCampaign list above, so a union of both lists would contain
            // duplicates.
            return new List<string>
            {
                "%Order.CustomerFullName%",
                "%Order.CustomerPhoneNumber%",
                "%Order.CustomerVatNumber%",
                "%Order.AffiliateFriendlyName%",
                "%Order.BillingFirstName%",
                "%Order.BillingLastName%",
                "%Order.BillingCompany%",
                "%Order.BillingAddress1%",
                "%Order.BillingAddress2%",
                "%Order.BillingCity%",
                "%Order.BillingStateProvince%",
                "%Order.BillingZipPostalCode%",
                "%Order.BillingCountry%",
                "%Order.BillingPhoneNumber%",
                "%Order.BillingEmail%",
                "%Order.BillingFaxNumber%",
                "%Order.BillingVatNumber%",
                "%Order.ShippingFirstName%",
                "%Order.ShippingLastName%",
                "%Order.ShippingCompany%",
                "%Order.ShippingAddress1%",
                "%Order.ShippingAddress2%",
                "%Order.ShippingCity%",
                "%Order.ShippingStateProvince%",
                "%Order.ShippingZipPostalCode%",
                "%Order.ShippingCountry%",
                "%Order.Shipping%",
                "%Order.PaymentMethod%",
                "%Order.VatNumber%",
                "%Order.CustomValues%"
            }.ToArray();
        }

        /// <summary>
        /// Add product list to HTML table
        /// </summary>
        /// <param name="messageTokenProvider">Message template token provider</param>
        /// <param name="products">Products</param>
        /// <param name="customer">Customer instance</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="languageId">Language identifier</param>
        /// <param name="template">HTML table template</param>
        /// <returns>HTML table row</returns>
        public static async Task<string> AddProductListToHtmlTableAsync(this IMessageTokenProvider messageTokenProvider, IList<Product> products,
            Customer customer, int storeId, int languageId, string template)
        {
            // One filled template copy is appended here per product, in input order.
            var result = new StringBuilder();

            // Services come from the global engine container because a static extension class has
            // no constructor to receive them.
            var productService = EngineContext.Current.Resolve<IProductService>();
            var pictureService = EngineContext.Current.Resolve<IPictureService>();
            var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
            var currencyService = EngineContext.Current.Resolve<ICurrencyService>();

            // The store sets the base URL for links and the context for the final price
            // calculation. If the ID matches no store, the current store is used instead.
            var requiredStore = await EngineContext.Current.Resolve<IStoreService>().GetStoreByIdAsync(storeId);

            if (requiredStore == null)
            {
                requiredStore = await EngineContext.Current.Resolve<IStoreContext>().GetCurrentStoreAsync();
            }

            var storeUrl = requiredStore == null
                ? string.Empty
                : requiredStore.Url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase)
                    ? requiredStore.Url.Trim(' ', '/')
                    : $"http{(requiredStore.SslEnabled ? "s" : "")}://{requiredStore.Url.Trim(' ', '/')}";

            // Prices are shown in the working currency of the current request context, not in a
            // currency taken from the customer argument.
            var customerCurrency = await EngineContext.Current.Resolve<IWorkContext>().GetWorkingCurrencyAsync();

            foreach (var product in products)
            {
                var priceStr = string.Empty;

                //price
                if (customer != null)
                {
                    // Without a customer, priceStr stays empty and both the Price and FullPrice
                    // tokens render blank. Otherwise the final price for this customer and store
                    // is computed, then taken including tax, converted from the primary store
                    // currency and formatted as a tax-inclusive price.
                    var (_, finalPrice, _, _) = await EngineContext.Current.Resolve<IPriceCalculationService>().GetFinalPriceAsync(product, customer, requiredStore);
                    var (priceInclTax, _) = await EngineContext.Current.Resolve<ITaxService>().GetProductPriceAsync(product, finalPrice, true, customer);

                    var priceInclTaxInCustomerCurrency = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(priceInclTax, customerCurrency);

                    priceStr = await priceFormatter.FormatPriceAsync(priceInclTaxInCustomerCurrency, true, customerCurrency, languageId, true);
                }

                // Both the name and the SEO name are looked up in the languageId passed in.
                string productName = await EngineContext.Current.Resolve<ILocalizationService>().GetLocalizedAsync(product, x => x.Name, languageId);
                string productSeName = await EngineContext.Current.Resolve<IUrlRecordService>().GetSeNameAsync(product, languageId);

                // The SEO name becomes a product URL by prefixing the store base; the same string
                // feeds the Link and AddToCart tokens.
                productSeName = $"{storeUrl}/{productSeName}";

                var productPrice = priceStr;

                var fullProductPrice = priceStr;

                // Only the first picture is requested. GetPictureUrlAsync is called with size 0
                // and showDefaultPicture true, so a product without pictures still yields the
                // default image URL.
                var picture = (await pictureService.GetPicturesByProductIdAsync(product.Id, 1)).FirstOrDefault();
                var (productPicture, _) = await pictureService.GetPictureUrlAsync(picture, 0, true, requiredStore?.Url);

                var brandName = "";

                var productDeal = "";

                var productBrand = "";

                var productBrandLogo = "";

                var productSpecs = "";

                var productLink = productSeName;
                var productBrandName = brandName;

                // Reviews are filtered in memory to approved ones from the storeId argument's
                // store, not from the fallback store resolved above.
                var productReviews = (await productService.GetAllProductReviewsAsync(productId: product.Id))
                    .Where(pr => pr.IsApproved && pr.StoreId == storeId)
                    .ToList();

                // The average rating is formatted with at most one decimal. Ratings 5, 4 and 4
                // average 4.333 and give "4.3/5"; ratings 4 and 4 give "4/5"; no matching reviews
                // give an empty string.
                var productEvaluation = productReviews.Any() ? $"{productReviews.Average(pr => pr.Rating):0.#}/5" : "";

                var addToCart = productLink;
                // The excluding-tax price comes from the product's base Price converted to the
                // working currency, not from the final price computed above. It is therefore free
                // of that calculation's adjustments and is filled even when customer is null.
                var finalPriceWithoutTax = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(product.Price, customerCurrency);
                var finalPriceWithoutTaxStr = await priceFormatter.FormatPriceAsync(finalPriceWithoutTax, true, customerCurrency, languageId, false);

                // Names starting with the fixed prefix below are blanked, so the Name token
                // renders empty for those products.
                productName = productName.StartsWith("FoxSmartCapmpaignProduct")? "": productName;

                var stock = "";

                // The Stock token is "1" only when the backorder mode allows quantity below zero.
                // Every other mode gives "0", whatever the actual stock quantity.
                if (product.BackorderModeId == (int)BackorderMode.AllowQtyBelow0)
                {
                    stock = "1";
                }
                else
                {
                    stock = "0";
                }

                // A new 32-character hex GUID is made for each row, so every row and every send
                // gets a different Link(s)Guid value.
                var guidLink = System.Guid.NewGuid().ToString().Replace("-", "");
                var distributorPictureExists = 0;

                // These are plain substring replacements. A token such as %Product(s)Price% cannot
                // match inside %Product(s)Price(excludingTax)%, because the closing percent sign
                // must follow directly, so the order of the calls does not change the output.
                // Spec(max:…), Image and 3Image tokens are always removed. Any token not listed
                // here stays in the text unchanged.
                var t = template
                    .Replace("%Product(s)Name%", WebUtility.HtmlEncode(productName))
                    .Replace("%Product(s)Brand%", WebUtility.HtmlEncode(productBrandName))
                    .Replace("%Product(s)Evaluation%", WebUtility.HtmlEncode(productEvaluation))
                    .Replace("%Product(s)Link%", WebUtility.HtmlEncode(productLink))
                    .Replace("%Product(s)Price%", WebUtility.HtmlEncode(productPrice))
                    .Replace("%Product(s)FullPrice%", WebUtility.HtmlEncode(fullProductPrice))
                    .Replace("%Product(s)Picture%", WebUtility.HtmlEncode(productPicture))
                    .Replace("%Brand(s)Picture%", WebUtility.HtmlEncode(productBrand))
                    .Replace("%Brand(s)LogoPicture%", WebUtility.HtmlEncode(productBrandLogo))
                    .Replace("%Product(s)Spec%", WebUtility.HtmlEncode(productSpecs))
                    .Replace("%Product(s)Spec(max:2)%", "")
                    .Replace("%Product(s)Spec(max:3)%", "")
                    .Replace("%Product(s)Spec(max:4)%", "")
                    .Replace("%Product(s)Spec(max:5)%", "")
                    .Replace("%Product(s)Spec(max:6)%", "")
                    .Replace("%Product(s)Spec(max:+)%", "")
                    .Replace("%Product(s)Deal%", WebUtility.HtmlEncode(productDeal))
                    .Replace("%Product(s)AddToCart%", WebUtility.HtmlEncode(addToCart))
                    .Replace("%Product(s)Price(excludingTax)%", WebUtility.HtmlEncode(finalPriceWithoutTaxStr))
                    .Replace("%Product(s)MPN%", WebUtility.HtmlEncode(product.ManufacturerPartNumber))
                    .Replace("%Product(s)Stock%", WebUtility.HtmlEncode(stock))
                    .Replace("%Product(s)Image(id:productTitle-productId-hash)%", "")
                    .Replace("%Product(s)3Image(id:productTitle-productId-hash)%", "")
                    .Replace("%Link(s)Guid%", WebUtility.HtmlEncode(guidLink))
                    .Replace("%Distributor(s)PictureExists%", WebUtility.HtmlEncode(distributorPictureExists.ToString()));
                result.Append(t);
            }

            return result.ToString();
        }

        /// <summary>
        /// Add order items to HTML table
        /// </summary>
        /// <param name="messageTokenProvider">Message template token provider</param>
        /// <param name="order">Order</param>
        /// <param name="orderItems">Order items</param>
        /// <param name="template">HTML table template</param>
        /// <returns>HTML table row</returns>
        public static async Task<string> AddOrderItemsToHtmlTableAsync(this IMessageTokenProvider messageTokenProvider, Order order, IList<OrderItem> orderItems, string template)
        {
            // One filled row per order item, in list order.
            var result = new StringBuilder();

            var productService = EngineContext.Current.Resolve<IProductService>();
            var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
            var currencyService = EngineContext.Current.Resolve<ICurrencyService>();

            foreach (var orderItem in orderItems)
            {
                var product = await productService.GetProductByIdAsync(orderItem.ProductId);

                // Names are localized into the language recorded on the order, not a language
                // passed in.
                var v = await EngineContext.Current.Resolve<ILocalizationService>().GetLocalizedAsync(product, x => x.Name, order.CustomerLanguageId);

                // A fresh hyphen-free GUID per row, as in the product table.
                var guidLink = System.Guid.NewGuid().ToString().Replace("-", "");

                var distributorPictureExists = 0;

                // Stored unit prices are converted with the CurrencyRate saved on the order, not a
                // current rate, so rows match the order's own amounts. They are then formatted
                // with the order's CustomerCurrencyCode and language.
                var unitPriceInclTax = currencyService.ConvertCurrency(orderItem.UnitPriceInclTax, order.CurrencyRate);
                var unitPriceExclTax = currencyService.ConvertCurrency(orderItem.UnitPriceExclTax, order.CurrencyRate);

                var priceInclTaxStr = await priceFormatter.FormatPriceAsync(unitPriceInclTax, true, order.CustomerCurrencyCode, order.CustomerLanguageId, true);
                var priceExclTaxStr = await priceFormatter.FormatPriceAsync(unitPriceExclTax, true, order.CustomerCurrencyCode, order.CustomerLanguageId, false);

                var priceStr = string.Empty;

                //price
                if (orderItem.UnitPriceInclTax != decimal.Zero)
                {
                    // The plain ProductPrice token gets the excluding-tax string, but only when
                    // the including-tax unit price is non-zero. For zero-priced items it stays
                    // empty, while the incl-tax and excl-tax tokens still show the formatted zero.
                    priceStr = priceExclTaxStr;
                }

                var isSmartDeal = 0;

                // A null attribute description becomes an empty string. Unlike most values, it is
                // inserted without HTML encoding, as is the quantity.
                var attributes = orderItem.AttributeDescription ?? string.Empty;

                var t = template.Replace("%Order.ProductName%", WebUtility.HtmlEncode(v))
                    .Replace("%Order.ProductPrice%", WebUtility.HtmlEncode(priceStr))
                    .Replace("%Order.ProductPrice(incl-tax)%", WebUtility.HtmlEncode(priceInclTaxStr))
                    .Replace("%Order.ProductPrice(excl-tax)%", WebUtility.HtmlEncode(priceExclTaxStr))
                    .Replace("%Order.ProductQuantity%", orderItem.Quantity.ToString())
                    .Replace("%Order.IsSmartDeal%", WebUtility.HtmlEncode(isSmartDeal.ToString()))
                    .Replace("%Distributor(s)PictureExists%", WebUtility.HtmlEncode(distributorPictureExists.ToString()))
                    .Replace("%Link(s)Guid%", WebUtility.HtmlEncode(guidLink))
                    .Replace("%Product.Attributes%", attributes);

                result.Append(t);
            }

            return result.ToString();
        }

        /// <summary>
        /// Add shopping cart to HTML table
        /// </summary>
        /// <param name="messageTokenProvider">Message template token provider</param>
        /// <param name="cart">Shopping cart</param>
        /// <param name="storeId">Store identifier</param>
        /// <param name="languageId">Language identifier</param>
        /// <param name="template">HTML table template</param>
        /// <returns>HTML table row</returns>
        public static async Task<string> AddShoppingCartToHtmlTableAsync(this IMessageTokenProvider messageTokenProvider,
            IList<ShoppingCartItem> cart, int storeId, int languageId, string template)
        {
            // One filled row per cart item, in cart order.
            var result = new StringBuilder();

            var sciService = EngineContext.Current.Resolve<IShoppingCartService>();
            var workContext = EngineContext.Current.Resolve<IWorkContext>();
            // This setting is read once. It decides both whether the tax service returns the price
            // with tax and which tax mode the formatter is told.
            var pricesIncludeTax = EngineContext.Current.Resolve<TaxSettings>().PricesIncludeTax;

            foreach (var cartItem in cart)
            {
                var product = await EngineContext.Current.Resolve<IProductService>().GetProductByIdAsync(cartItem.ProductId);

                // The attribute text is wrapped in parentheses before encoding, so the token
                // always contains at least the two parentheses.
                var v = WebUtility.HtmlEncode($"({await EngineContext.Current.Resolve<IProductAttributeFormatter>().FormatAttributesAsync(product, cartItem.AttributesXml)})");

                var priceStr = string.Empty;

                // The second argument true makes the unit price include discounts.
                var (unitPrice, _, _) = await sciService.GetUnitPriceAsync(cartItem, true);

                //price
                if (unitPrice != decimal.Zero)
                {
                    // Tax is computed for the current customer from the work context, not from the
                    // cart item's own customer. A zero unit price skips tax, conversion and
                    // formatting, leaving the UnitPrice token empty.
                    var (price, _) = await EngineContext.Current.Resolve<ITaxService>().GetProductPriceAsync(product, unitPrice, pricesIncludeTax, await workContext.GetCurrentCustomerAsync());

                    var currency = await workContext.GetWorkingCurrencyAsync();
                    var priceInCurrency = await EngineContext.Current.Resolve<ICurrencyService>().ConvertFromPrimaryStoreCurrencyAsync(price, currency);

                    priceStr = await EngineContext.Current.Resolve<IPriceFormatter>()
                        .FormatPriceAsync(priceInCurrency, true, currency, languageId, pricesIncludeTax);
                }

                // The product name is localized into languageId and encoded inline; the quantity
                // is encoded as its plain integer text.
                var t = template.Replace("%ShoppingCart.ProductName%", WebUtility.HtmlEncode(await EngineContext.Current.Resolve<ILocalizationService>().GetLocalizedAsync(product, x => x.Name, languageId)))
                    .Replace("%ShoppingCart.ProductAttributes%", v)
                    .Replace("%ShoppingCart.UnitPrice%", WebUtility.HtmlEncode(priceStr))
                    .Replace("%ShoppingCart.Quantity%", WebUtility.HtmlEncode(cartItem.Quantity.ToString()));

                result.Append(t);

            }

            return result.ToString();
        }
        #endregion

        /// <summary>
        /// Returns a language to render in. It uses the requested language if it exists and is
        /// published, else the first language the service returns for storeId, else the first of
        /// all languages. Each fallback runs only when the previous result is null or unpublished.
        /// After the last step only a null result throws, so an unpublished language can still be
        /// returned.
        /// </summary>
        public static async Task<Language> EnsureLanguageIsActiveAsync(this IMessageTokenProvider messageTokenProvider, int languageId, int storeId)
        {
            //load language by specified ID
            var languageService = EngineContext.Current.Resolve<ILanguageService>();
            var language = await languageService.GetLanguageByIdAsync(languageId);

            if (language == null || !language.Published)
            {
                //load any language from the specified store
                language = (await languageService.GetAllLanguagesAsync(storeId: storeId)).FirstOrDefault();
            }

            // This second check also catches a store-level result that is null or unpublished,
            // including when the store has no languages at all.
            if (language == null || !language.Published)
            {
                //load any language
                language = (await languageService.GetAllLanguagesAsync()).FirstOrDefault();
            }

            if (language == null)
                throw new Exception("No active language could be loaded");

            return language;
        }
    }
}

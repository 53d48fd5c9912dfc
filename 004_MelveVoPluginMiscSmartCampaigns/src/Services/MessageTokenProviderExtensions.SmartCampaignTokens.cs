/*
 * Adds the smart-campaign tokens to a message token list: unsubscribe and recovery links, the
 * order total, HTML tables of order items, product lists, and cart and wishlist contents. Each
 * table section runs only when the campaign body contains its placeholder. When a section renders
 * nothing, an empty token with its key is added; for the product list this happens only if that
 * key is not already present. Order items are loaded once and shared between sections, and an
 * order or language found in one section carries into the later ones. For order-event campaign
 * types with an order, product lists are rebuilt from the order's items, filtered by the
 * campaign's products unless the campaign applies to all products.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Extensions;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using System.Linq.Expressions;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public static partial class MessageTokenProviderExtensions
    {
        /// <summary>
        /// The caller's token list is changed in place by appending tokens; existing entries are
        /// not removed.
        /// </summary>
        public static async Task AddSmartCampaignTokensAsync(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens, Customer customer, Store store, SmartCampaign smartCampaign, string email, Order order = null)
        {
            // Without a recipient address or a campaign body nothing is added, and the caller's
            // list is left unchanged.
            if (string.IsNullOrWhiteSpace(email))
                return;

            if (string.IsNullOrWhiteSpace(smartCampaign.Body))
                return;

            var productService = EngineContext.Current.Resolve<IProductService>();
            var orderService = EngineContext.Current.Resolve<IOrderService>();
            var shoppingCartService = EngineContext.Current.Resolve<IShoppingCartService>();
            var smartCampaignService = EngineContext.Current.Resolve<ISmartCampaignService>();
            // The repository is queried directly for the cart and wishlist campaign types, while
            // the CartProducts and WishlistProducts tokens go through the cart service.
            var shoppingCartItemRepository = EngineContext.Current.Resolve<IRepository<ShoppingCartItem>>();
            var storeUrl = store.Url;
            // A null customer gives language id 0 until an order or EnsureLanguageIsActiveAsync
            // supplies another one.
            var languageId = customer?.LanguageId ?? 0;
            var unsubscribeLink = "";
            var recoveryLink = "";
            // Both links need a store URL; when it is blank, the tokens are still added but with
            // empty values.
            if (!string.IsNullOrWhiteSpace(storeUrl))
            {
                // The unsubscribe link carries the recipient address passed through
                // HexadecimalEncoding.ToHexString as its email route value, not the plain address.
                unsubscribeLink = GetStoreUrl(store, SmartCampaignDefaults.UnsubscribeUrl, new { email = HexadecimalEncoding.ToHexString(email) });
                recoveryLink = GetStoreUrl(store, SmartCampaignDefaults.RecoveryOrderUrl, null);
            }

            // The true flag marks the value as never HTML-encoded, which keeps the links and the
            // HTML tables below intact in the message.
            tokens.Add(new Token("UnsubscribeLink", unsubscribeLink, true));
            tokens.Add(new Token("RecoveryLink", recoveryLink, true));

            // This token is added only when the body uses it, and it is empty without an order.
            // The total is formatted in the currency that GetWorkingCurrencyAsync returns for the
            // customer and the order's store.
            if (smartCampaign.Body.Contains("%Order.OrderTotalValue%"))
            {
                if (order != null)
                {
                    var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();
                    Currency currency = await GetWorkingCurrencyAsync(customer, order.StoreId);
                    tokens.Add(new Token("Order.OrderTotalValue", await priceFormatter.FormatPriceAsync(order.OrderTotal, true, currency)));
                }
                else 
                {
                    tokens.Add(new Token("Order.OrderTotalValue", ""));
                }
            }
            // orderItems is loaded at most once and reused by every later section that needs the
            // order's items. isTokenAdded records whether the current section produced a token and
            // is reset after each section.
            IList<OrderItem> orderItems = null;
            bool isTokenAdded = false;

            // Both order-item tokens render the full item list with the same row template, and
            // only for the seven order-event campaign types when an order is given.
            if (smartCampaign.Body.Contains("%Order.HashPopular3OrderItems%") && order != null &&
                (smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPaid
                || smartCampaign.SmartCampaignType == SmartCampaignType.AdminAfterOrderPaid
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPlaced
                || smartCampaign.SmartCampaignType == SmartCampaignType.NotPaidOrder 
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterShipmentDelivered
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderCompletion
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderDelivered))
            {
                if (orderItems == null)
                    orderItems = await orderService.GetOrderItemsAsync(order.Id);

                if (orderItems.Any())
                {
                    tokens.Add(new Token("Order.HashPopular3OrderItems", await messageTokenProvider.AddOrderItemsToHtmlTableAsync(order, orderItems, SmartCampaignDefaults.OrderItemRowTemplate), true));
                    isTokenAdded = true;
                }                    
            }
            // A key that produced no table still gets an empty, non-encoded token.
            if (!isTokenAdded)
                tokens.Add(new Token("Order.HashPopular3OrderItems", "", true));
            isTokenAdded = false;

            if (smartCampaign.Body.Contains("%Order.OrderItems%") && order != null &&
                (smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPaid
                || smartCampaign.SmartCampaignType == SmartCampaignType.AdminAfterOrderPaid
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPlaced
                || smartCampaign.SmartCampaignType == SmartCampaignType.NotPaidOrder
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterShipmentDelivered
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderCompletion
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderDelivered))
            {
                if (orderItems == null)
                    orderItems = await orderService.GetOrderItemsAsync(order.Id);

                if (orderItems.Any())
                {
                    tokens.Add(new Token("Order.OrderItems", await messageTokenProvider.AddOrderItemsToHtmlTableAsync(order, orderItems, SmartCampaignDefaults.OrderItemRowTemplate), true));
                    isTokenAdded = true;
                }
            }

            if (!isTokenAdded)
                tokens.Add(new Token("Order.OrderItems", "", true));
            isTokenAdded = false;

            IList<Product> products = null;
            // Recently viewed products are the starting set; for order-event types this list is
            // replaced below.
            if (customer != null && smartCampaign.Body.Contains("%RecentlyViewedProducts%"))
            {
                products = await smartCampaign.GetRecentlyViewedProductsAsync(customer, store);
                if (smartCampaign.SmartCampaignType == SmartCampaignType.ByBuyersOfTheProduct)
                {
                    // For buyer campaigns without an order, the customer's last order in this
                    // store is taken. It stays in order, so the later sections see it too.
                    if (order == null)
                        order = (await orderService.SearchOrdersAsync(storeId: store.Id, customerId: customer.Id)).LastOrDefault();
                    if (order != null)
                        languageId = order.CustomerLanguageId;
                }
                if (order != null && (smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPaid
                || smartCampaign.SmartCampaignType == SmartCampaignType.AdminAfterOrderPaid
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPlaced
                || smartCampaign.SmartCampaignType == SmartCampaignType.NotPaidOrder
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterShipmentDelivered
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderCompletion
                || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderDelivered))
                {
                    // The list is cleared and refilled from the order's items. Each product id is
                    // added once: every product when ForAllProduct is set, otherwise only products
                    // listed for the campaign, and ids whose product does not load are skipped.
                    // Example: items for products 5, 5 and 9, with only 9 in the campaign, give a
                    // one-product list.
                    products.Clear();
                    languageId = order.CustomerLanguageId;
                    if (orderItems == null)
                        orderItems = await orderService.GetOrderItemsAsync(order.Id);
                    foreach (var orderItem in orderItems)
                    {
                        if (products.Any(p => p.Id == orderItem.ProductId))
                            continue;

                        if (smartCampaign.ForAllProduct)
                        { 
                            var p = await productService.GetProductByIdAsync(orderItem.ProductId);
                            if (p != null)
                                products.Add(p);
                            continue;
                        }
                        if ((await smartCampaignService.GetSmartCampaignProductBySmartCampaignIdAsync(smartCampaign.Id)).FirstOrDefault(p => p.ProductId == orderItem.ProductId) != null)
                        {
                            var p = await productService.GetProductByIdAsync(orderItem.ProductId);
                            if (p != null)
                                products.Add(p);
                        }
                    }
                }
                // The language is passed through EnsureLanguageIsActiveAsync for this store before
                // rendering, and its Id replaces languageId for this section and the later ones.
                languageId = (await EnsureLanguageIsActiveAsync(messageTokenProvider, languageId, store.Id)).Id;
                if (products != null && products.Any())
                {
                    // Distinct drops repeated references before the table is rendered with the
                    // campaign table CSS class.
                    tokens.Add(new Token("RecentlyViewedProducts", await messageTokenProvider.AddProductListToHtmlTableAsync(products.Distinct().ToList(), customer, store.Id, languageId, SmartCampaignDefaults.TableCssClass), true));
                    isTokenAdded = true;
                }
                // products is reset so that the next section starts from its own list.
                products = null;
            }

            if (!isTokenAdded)
                tokens.Add(new Token("RecentlyViewedProducts", "", true));
            isTokenAdded = false;

            // The placeholder checked here is %ShoppingCart.CartProducts%, but the rendered table
            // is stored under the ProductList key.
            if (customer != null && smartCampaign.Body.Contains("%ShoppingCart.CartProducts%"))
            {
                // Campaign types without a case below keep this empty list.
                products = [];

                switch (smartCampaign.SmartCampaignType)
                {
                    case SmartCampaignType.ByCustomerRecentlyViewedProducts:
                        products = await smartCampaign.GetRecentlyViewedProductsAsync(customer, store);
                        break;
                    case SmartCampaignType.ByCustomerHasTheProductInTheCart:
                    case SmartCampaignType.ByCustomerHasTheProductInTheWishlist:
                        {
                            // Items are read from the shopping cart repository for this customer
                            // and store, then narrowed by cart type id: the cart campaign type
                            // takes one id and the wishlist type the other.
                            var productQuery = shoppingCartItemRepository.Table.Where(
                                    x => x.CustomerId == customer.Id && x.StoreId == store.Id);
                            if (smartCampaign.SmartCampaignType == SmartCampaignType.ByCustomerHasTheProductInTheCart || smartCampaign.SmartCampaignType == SmartCampaignType.AbandonedCarts)
                                productQuery = productQuery.Where(x => x.ShoppingCartTypeId == 1);
                            else
                                productQuery = productQuery.Where(x => x.ShoppingCartTypeId == 2);

                            var productIds = new List<int>();
                            var productIdsInSmartCampaign = new List<int>();
                            // The campaign's product ids are loaded once for filtering; with
                            // ForAllProduct the list stays empty and every item passes.
                            if(!smartCampaign.ForAllProduct)                 
                                productIdsInSmartCampaign = (await smartCampaignService.GetSmartCampaignProductBySmartCampaignIdAsync(smartCampaign.Id)).Select(p=>p.ProductId).ToList();
                            foreach (var shoppingCartItem in productQuery)
                            {
                                if (smartCampaign.ForAllProduct || productIdsInSmartCampaign.Contains(shoppingCartItem.ProductId))
                                { 
                                    if(!productIds.Contains(shoppingCartItem.ProductId))
                                        productIds.Add(shoppingCartItem.ProductId);
                                }
                            }

                            // Products are fetched in a single call, and only when at least one id
                            // remained; otherwise the list stays empty.
                            if (productIds.Any())
                                products = await productService.GetProductsByIdsAsync(productIds.ToArray());
                        }
                        break;
                    case SmartCampaignType.ByAllCustomers:
                        {
                            // For all-customer campaigns, the product list is exactly the
                            // campaign's configured products, with no check against the customer.
                            var productIds = (await smartCampaignService.GetSmartCampaignProductBySmartCampaignIdAsync(smartCampaign.Id)).Select(p => p.ProductId).ToArray();
                            if (productIds.Any())
                                products = await productService.GetProductsByIdsAsync(productIds.ToArray());
                        }
                        break;
                    case SmartCampaignType.ByBuyersOfTheProduct:
                        {
                            // The customer's orders in this store created between the campaign's
                            // start and end times are scanned, and each product id is collected
                            // once. Ids are limited to campaign products unless ForAllProduct is
                            // set, and the campaign product list is fetched again for each order
                            // item.
                            var orders = await orderService.SearchOrdersAsync(storeId: store.Id, customerId: customer.Id, createdFromUtc: smartCampaign.StartDateTimeUtc, createdToUtc: smartCampaign.EndDateTimeUtc);
                            var productIds = new List<int>();
                            foreach (var o in orders)
                            {
                                var items = await orderService.GetOrderItemsAsync(o.Id);

                                foreach (var orderItem in items)
                                {

                                    if (!smartCampaign.ForAllProduct)
                                    {
                                        if (!(await smartCampaignService.GetSmartCampaignProductBySmartCampaignIdAsync(smartCampaign.Id)).Any(p => p.ProductId == orderItem.ProductId))
                                            continue;
                                    }

                                    if (!productIds.Contains(orderItem.ProductId))
                                        productIds.Add(orderItem.ProductId);
                                }
                            }
                            products = await productService.GetProductsByIdsAsync(productIds.ToArray());

                            // A missing order is filled with the last order from this search, and
                            // its language is used for rendering.
                            if (order == null)
                                order = orders.LastOrDefault();
                            if (order != null)
                            {
                                languageId = order.CustomerLanguageId;
                            }
                        }
                        break;
                }

                // Order-event types with an order replace the list with the order's products,
                // using the same rules as the recently viewed section.
                if (order != null && (smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPaid
                 || smartCampaign.SmartCampaignType == SmartCampaignType.AdminAfterOrderPaid
                 || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPlaced
                 || smartCampaign.SmartCampaignType == SmartCampaignType.NotPaidOrder
                 || smartCampaign.SmartCampaignType == SmartCampaignType.AfterShipmentDelivered
                 || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderCompletion
                 || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderDelivered))
                {
                    products.Clear();
                    languageId = order.CustomerLanguageId;
                    if (orderItems == null)
                        orderItems = await orderService.GetOrderItemsAsync(order.Id);
                    foreach (var orderItem in orderItems)
                    {

                        if (products.Any(p => p.Id == orderItem.ProductId))
                            continue;


                        if (smartCampaign.ForAllProduct)
                        {
                            Product p = await productService.GetProductByIdAsync(orderItem.ProductId);
                            if (p != null)
                                products.Add(p);
                            continue;
                        }
                        if ((await smartCampaignService.GetSmartCampaignProductBySmartCampaignIdAsync(smartCampaign.Id)).FirstOrDefault(p => p.ProductId == orderItem.ProductId) != null)
                        {
                            Product p = await productService.GetProductByIdAsync(orderItem.ProductId);
                            if (p != null)
                                products.Add(p);
                        }
                    }
                }
                // The language is checked again, because this section may have switched it to the
                // language of an order.
                languageId = (await EnsureLanguageIsActiveAsync(messageTokenProvider, languageId, store.Id)).Id;
                if (products != null && products.Any())
                {
                    tokens.Add(new Token("ProductList", await messageTokenProvider.AddProductListToHtmlTableAsync(products, customer, store.Id, languageId, SmartCampaignDefaults.TableCssClass), true));
                    isTokenAdded = true;
                }
                products = null;
            }

            if (!isTokenAdded)
            { 
                // An empty ProductList is added only if no token with that key exists yet,
                // compared case-insensitively, so a value supplied earlier by the caller is kept.
                if(!tokens.Any(t => t.Key.Equals("ProductList", StringComparison.InvariantCultureIgnoreCase)))
                    tokens.Add(new Token("ProductList", "", true));
            }
            isTokenAdded = false;

            if (customer != null && smartCampaign.Body.Contains("%CartProducts%"))
            { 
                // The customer's shopping cart for this store is rendered with the cart row
                // template; an empty cart gives an empty token.
                languageId = (await EnsureLanguageIsActiveAsync(messageTokenProvider, languageId, store.Id)).Id;
                var shoppingCarts = await shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, store.Id);
                if (shoppingCarts.Any())
                { 
                    tokens.Add(new Token("CartProducts", await messageTokenProvider.AddShoppingCartToHtmlTableAsync(shoppingCarts, store.Id, languageId, SmartCampaignDefaults.CartRowTemplate), true));
                    isTokenAdded = true;
                }
            }
            if (!isTokenAdded)
                tokens.Add(new Token("CartProducts", "", true));
            isTokenAdded = false;

            if (customer != null && smartCampaign.Body.Contains("%WishlistProducts%"))
            { 
                languageId = (await EnsureLanguageIsActiveAsync(messageTokenProvider, languageId, store.Id)).Id;
                // This section follows the cart section, but uses the wishlist type with the same
                // row template.
                var shoppingCarts = await shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.Wishlist, store.Id);
                if (shoppingCarts.Any())
                {
                    tokens.Add(new Token("WishlistProducts", await messageTokenProvider.AddShoppingCartToHtmlTableAsync(shoppingCarts, store.Id, languageId, SmartCampaignDefaults.CartRowTemplate), true));
                    isTokenAdded = true;
                }
            }
            if (!isTokenAdded)
                tokens.Add(new Token("WishlistProducts", "", true));
        }
    }
}

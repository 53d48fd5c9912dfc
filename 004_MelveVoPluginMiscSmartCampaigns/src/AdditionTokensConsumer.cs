/*
 * Adds campaign message tokens in response to three token events from the messaging system. For a
 * customer, it adds subscription tokens for the customer's email in the current store. For an
 * order, it loads the order's billing address, store, customer, items and products. It then
 * replaces the items token with an HTML product table, adds the order date, and swaps the customer
 * email token for subscription tokens keyed to the billing email. The third handler only registers
 * extra token names so they are offered as available tokens.
 */
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;

namespace MelveVo.Plugin.Misc.SmartCampaigns;

/// <summary>
/// Each handler changes the token list it receives in place and returns nothing else.
/// </summary>
public class AdditionTokensConsumer : IConsumer<EntityTokensAddedEvent<Customer>>, IConsumer<EntityTokensAddedEvent<Order>>, IConsumer<AdditionalTokensAddedEvent>
{
    #region Fields
    private readonly IMessageTokenProvider _messageTokenProvider;
    private readonly IOrderService _orderService;
    private readonly IProductService _productService;
    private readonly ICustomerService _customerService;
    private readonly IAddressService _addressService;
    private readonly IStoreService _storeService;
    private readonly IStoreContext _storeContext;
    #endregion

    #region Ctor
    public AdditionTokensConsumer(IMessageTokenProvider messageTokenProvider,
        IOrderService orderService,
        IProductService productService,
        ICustomerService customerService,
        IAddressService addressService,
        IStoreService storeService,
        IStoreContext storeContext)
    {
        _messageTokenProvider = messageTokenProvider;
        _orderService = orderService;
        _productService = productService;
        _customerService = customerService;
        _addressService = addressService;
        _storeService = storeService;
        _storeContext = storeContext;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Handle customer entity  event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EntityTokensAddedEvent<Customer> eventMessage)
    {
        // A null entity leaves the token list untouched.
        var customer = (Customer)eventMessage.Entity;
        if (customer == null)
            return;
        // The store comes from the current request context, not from any store tied to the
        // customer.
        var store = await _storeContext.GetCurrentStoreAsync();

        // A missing email is passed on as an empty string.
        var email = customer?.Email ?? "";


        // The case-insensitive check skips the call when the unsubscribe HTML token is already
        // present, so handling the same list twice does not add the subscription tokens again.
        if (!eventMessage.Tokens.Any(t => t.Key.Equals("MelveVoSmartCampaigns.unsubscribeurlhtml", StringComparison.InvariantCultureIgnoreCase)))
            await _messageTokenProvider.AddSmartSubscriptionTokensAsync(eventMessage.Tokens, email, store);

    }



    /// <summary>
    /// Handle order entity  event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public async Task HandleEventAsync(EntityTokensAddedEvent<Order> eventMessage)
    {
        var order = (Order)eventMessage.Entity;
        if (order == null)
            return;
        var billingAddress = await _addressService.GetAddressByIdAsync(order.BillingAddressId);
        // Unlike the customer handler, the store is taken from the order's own StoreId.
        var store = await _storeService.GetStoreByIdAsync(order.StoreId);
        var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
        var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
        // An order with no items gives an empty id array and so an empty product list.
        IList<Product> products = await _productService
                    .GetProductsByIdsAsync(orderItems.Select(o => o.ProductId).ToArray());


        // The existing items token is removed before a new one is added, leaving one token with
        // this key; only the first match is removed.
        var existsMelveVoSmartCampaignstoken = eventMessage.Tokens.FirstOrDefault(t =>
                t.Key.Equals("MelveVoSmartCampaigns.items", StringComparison.InvariantCultureIgnoreCase));
            if (existsMelveVoSmartCampaignstoken != null)
                eventMessage.Tokens.Remove(existsMelveVoSmartCampaignstoken);


        if (products.Any())
        {
            // The final true marks the token as never HTML-encoded, so the generated table markup
            // is inserted as is.
            eventMessage.Tokens.Add(new Token("MelveVoSmartCampaigns.items",
                await _messageTokenProvider.AddProductListToHtmlTableAsync(products, customer, order.StoreId,
                    order.CustomerLanguageId, SmartCampaignDefaults.TableCssClass), true));
        }
        else
        {
            // With no products, the key still exists, so the placeholder resolves to nothing.
            eventMessage.Tokens.Add(new Token("MelveVoSmartCampaigns.items", "", true));
        }
        // The UTC value is not converted to local time, and the short date format follows the
        // current thread culture.
        eventMessage.Tokens.Add(new Token("MelveVoSmartCampaigns.CreatedOnUtc", order.CreatedOnUtc.ToShortDateString()));


        // The email comes from the billing address, not the customer account; no billing address
        // gives an empty string.
        var email = billingAddress?.Email ?? "";

        // Only the first Customer.Email token, matched case-insensitively, is removed before the
        // subscription tokens are added.
        var existsCustomertoken = eventMessage.Tokens.FirstOrDefault(t =>
           t.Key.Equals("Customer.Email", StringComparison.InvariantCultureIgnoreCase));
        if (existsCustomertoken != null)
            eventMessage.Tokens.Remove(existsCustomertoken);

        await _messageTokenProvider.AddSmartSubscriptionTokensAsync(eventMessage.Tokens, email, store);

    }

    /// <summary>
    /// Handle additional tokens added event
    /// </summary>
    /// <param name="eventMessage">Event message</param>
    public Task HandleEventAsync(AdditionalTokensAddedEvent eventMessage)
    {
        // These names are only declared as available here; their values are not set by this
        // handler.
        eventMessage.AddTokens("MelveVoSmartCampaigns.TemplateFile",
            "MelveVoSmartCampaigns.Client.TemplateValueSetting",
            "MelveVoSmartCampaigns.Client.TemplateCustomMessageBody");

        return Task.CompletedTask;
    }


    #endregion

}

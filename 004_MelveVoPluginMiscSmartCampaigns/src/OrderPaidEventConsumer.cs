/*
 * Turns order, customer and shipment events into queued smart campaign emails by choosing which
 * campaign types each event stands for. Each order-based handler builds a list of campaign type
 * ids and passes the order to ProcessSmartCampaignsForOrderAsync. That method finds the recipient
 * address, loads the store's campaigns of those types and checks each campaign against the order.
 * It then queues an email and writes a success report for each campaign that passes. The
 * registration handler skips the per-order check and queues an email for every matching campaign.
 * The debug flag is read once from settings in the constructor and gates all diagnostic logging.
 */
using Nop.Core.Domain.Customers;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Services;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using System.Text;

namespace MelveVo.Plugin.Misc.SmartCampaigns;

/// <summary>
/// Handles order, customer and shipment events and queues smart campaign emails.
/// </summary>
public class OrderPaidEventConsumer :
    IConsumer<OrderPaidEvent>,
    IConsumer<OrderPlacedEvent>,
    IConsumer<OrderStatusChangedEvent>,
    IConsumer<CustomerRegisteredEvent>,
    IConsumer<ShipmentDeliveredEvent>
{
    #region Fields

    private readonly ICustomerService _customerService;
    private readonly IAddressService _addressService;
    private readonly IOrderService _orderService;
    private readonly IStoreService _storeService;
    private readonly ISmartCampaignService _smartCampaignService;
    private readonly ISmartCampaignProcessingService _smartCampaignProcessingService;
    private readonly AllaVex _allaVex;
    /// <summary>
    /// Copied from settings when the consumer is built, so a later change to the settings object
    /// does not affect this instance.
    /// </summary>
    private bool _showDebugInfo;

    #endregion

    #region Ctor

    public OrderPaidEventConsumer(
        ICustomerService customerService,
        IAddressService addressService,
        IStoreService storeService,
        IOrderService orderService,
        ISmartCampaignService smartCampaignService,
        ISmartCampaignProcessingService smartCampaignProcessingService,
        SmartCampaignSettings smartCampaignssettings,
        AllaVex allaVex)
    {
        _customerService = customerService;
        _addressService = addressService;
        _storeService = storeService;
        _orderService = orderService;
        _smartCampaignService = smartCampaignService;
        _smartCampaignProcessingService = smartCampaignProcessingService;
        _showDebugInfo = smartCampaignssettings.showDebugInfo;
        _allaVex = allaVex;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handles the order paid event.
    /// </summary>
    /// <param name="eventMessage">The event message containing the order.</param>
    public async Task HandleEventAsync(OrderPaidEvent eventMessage)
    {
        if (eventMessage?.Order is null)
            return;

        if (_showDebugInfo)
            await LogMessageAsync($"Order paid event: order #{eventMessage.Order.Id}");

        // A paid order feeds both customer-facing and admin campaigns, and the admin type is sent
        // to a different address further down.
        var scTypeIds = new List<int>
        {
            (int)SmartCampaignType.AfterOrderPaid,
            (int)SmartCampaignType.AdminAfterOrderPaid
        };

        await ProcessSmartCampaignsForOrderAsync(eventMessage.Order, scTypeIds);
    }

    /// <summary>
    /// Handles the order placed event.
    /// </summary>
    /// <param name="eventMessage">The event message containing the order.</param>
    public async Task HandleEventAsync(OrderPlacedEvent eventMessage)
    {
        if (eventMessage?.Order is null)
            return;

        if (_showDebugInfo)
            await LogMessageAsync($"Order placed event: order #{eventMessage.Order.Id}");

        var scTypeIds = new List<int>
        {
            (int)SmartCampaignType.AfterOrderPlaced
        };

        await ProcessSmartCampaignsForOrderAsync(eventMessage.Order, scTypeIds);
    }

    /// <summary>
    /// Handles the order status changed event.
    /// </summary>
    /// <param name="eventMessage">The event message containing the order.</param>
    public async Task HandleEventAsync(OrderStatusChangedEvent eventMessage)
    {
        if (eventMessage?.Order is null)
            return;

        // Only a move into Complete counts, so any other new status ends the handler here.
        if (eventMessage.Order.OrderStatus != OrderStatus.Complete)
            return;

        // A status change where the order was already Complete is ignored, so completion campaigns
        // are not queued again for an order that stays Complete.
        if (eventMessage.PreviousOrderStatus == OrderStatus.Complete)
            return;

        if (_showDebugInfo)
            await LogMessageAsync($"Order status changed to complete: order #{eventMessage.Order.Id}");

        var scTypeIds = new List<int>
        {
            (int)SmartCampaignType.AfterOrderCompletion
        };

        await ProcessSmartCampaignsForOrderAsync(eventMessage.Order, scTypeIds);
    }

    /// <summary>
    /// Handles the customer registered event.
    /// </summary>
    /// <param name="eventMessage">The event message containing the customer.</param>
    public async Task HandleEventAsync(CustomerRegisteredEvent eventMessage)
    {
        // Nothing can be queued without an address, so a customer with a blank email is dropped
        // before any lookup.
        if (eventMessage?.Customer is null || string.IsNullOrWhiteSpace(eventMessage.Customer.Email))
            return;

        if (_showDebugInfo)
            await LogMessageAsync($"Customer registered event: customer #{eventMessage.Customer.Id}, email: {eventMessage.Customer.Email}");

        var customer = eventMessage.Customer;
        var email = customer.Email;
        // Campaigns are matched against the store the customer registered in.
        var storeId = customer.RegisteredInStoreId;
        var scTypeIds = new List<int>
        {
            (int)SmartCampaignType.AfterCustomerRegistration
        };

        var smartCampaigns = await _smartCampaignService.GetAllSmartCampaignsAsync(
            scTypeIds,
            storeId,
            null,
            0,
            int.MaxValue - 1,
            false);

        if (_showDebugInfo)
        {
            var debugLog = new StringBuilder();
            debugLog.AppendLine($"Found {smartCampaigns.Count} registration campaign(s) for store #{storeId}, customer email: {email}");
            foreach (var sc in smartCampaigns)
            {
                debugLog.AppendLine($"Campaign #{sc.Id}: {sc.Name}");
            }
            await LogMessageAsync(debugLog.ToString());
        }

        // Skips the store lookup when no campaign matched.
        if (!smartCampaigns.Any())
            return;

        var store = await _storeService.GetStoreByIdAsync(storeId);

        foreach (var smartCampaign in smartCampaigns)
        {
            // Unlike the order path, this has no condition check, no skip rules and no report
            // entry, so each returned campaign gets one email to the registration address.
            await _smartCampaignProcessingService.SaveQueuedEmailAsync(
                smartCampaign,
                email,
                store);
        }
    }

    /// <summary>
    /// Handles the shipment delivered event.
    /// </summary>
    /// <param name="eventMessage">The event message containing the shipment.</param>
    public async Task HandleEventAsync(ShipmentDeliveredEvent eventMessage)
    {
        if (eventMessage?.Shipment is null)
            return;

        // The event carries only the shipment, so the order is loaded to get its customer, store
        // and overall shipping status.
        var order = await _orderService.GetOrderByIdAsync(eventMessage.Shipment.OrderId);
        if (order is null)
            return;

        if (_showDebugInfo)
            await LogMessageAsync($"Shipment delivered event: order #{order.Id}");

        var scTypeIds = new List<int>
        {
            (int)SmartCampaignType.AfterShipmentDelivered
        };

        // One delivered shipment does not mean the whole order is delivered. The order-level type
        // is added only when the order's ShippingStatus reads Delivered, so a partly delivered
        // order triggers only shipment campaigns.
        if (order.ShippingStatus == ShippingStatus.Delivered)
            scTypeIds.Add((int)SmartCampaignType.AfterOrderDelivered);

        await ProcessSmartCampaignsForOrderAsync(order, scTypeIds);
    }

    /// <summary>
    /// Processes smart campaigns for the given order.
    /// </summary>
    /// <param name="order">The order to process.</param>
    /// <param name="scTypeIds">The smart campaign type ids.</param>
    private async Task ProcessSmartCampaignsForOrderAsync(Order order, List<int> scTypeIds)
    {
        if (order is null)
            return;

        // The customer must exist even though the email lookup can fall back to addresses, so an
        // order whose customer cannot be loaded queues nothing.
        var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
        if (customer is null)
            return;

        // The recipient comes from the customer email first, then the billing address email, then
        // the shipping address email.
        var email = await GetCustomerEmailAsync(order);
        if (string.IsNullOrWhiteSpace(email))
            return;

        if (_showDebugInfo)
        {
            await LogMessageAsync($"Order #{order.Id}, customer email: {email}");
        }

        var smartCampaigns = await _smartCampaignService.GetAllSmartCampaignsAsync(
            scTypeIds,
            order.StoreId,
            null,
            0,
            int.MaxValue - 1,
            false);

        if (_showDebugInfo)
        {
            // This list is logged before filtering, so it can include campaigns that are later
            // skipped by the ForExistingOrders rule or the condition check.
            var debugLog = new StringBuilder();
            debugLog.AppendLine($"Order #{order.Id}, customer email: {email}, found {smartCampaigns.Count} campaign(s)");
            foreach (var sc in smartCampaigns)
            {
                debugLog.AppendLine($"Campaign #{sc.Id}: {sc.Name}");
            }
            await LogMessageAsync(debugLog.ToString());
        }

        if (!smartCampaigns.Any())
            return;

        // The store is loaded once and shared by every email queued for this order.
        var store = await _storeService.GetStoreByIdAsync(order.StoreId);

        foreach (var smartCampaign in smartCampaigns)
        {
            // AfterOrderPlaced campaigns flagged ForExistingOrders never send from this event
            // path.
            if (smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPlaced && smartCampaign.ForExistingOrders)
                continue;

            // A false result skips the campaign without any report entry. The admin campaign is
            // checked with the customer's email, not the admin address.
            var rightCondition = await _smartCampaignProcessingService.CheckOneOrderAsync(
                smartCampaign,
                order,
                email);

            if (!rightCondition)
                continue;

            var emailTo = email;
            // Admin campaigns go to the address of the campaign's email account instead of the
            // customer's.
            if (smartCampaign.SmartCampaignType == SmartCampaignType.AdminAfterOrderPaid)
            {
                var emailAccount = await _smartCampaignProcessingService.GetEmailAccountByIdAsync(smartCampaign);
                emailTo = emailAccount.Email;
            }

            var eqResult = await _smartCampaignProcessingService.SaveQueuedEmailAsync(
                smartCampaign,
                emailTo,
                store,
                null,
                order);

            // A nonzero result is treated as a queued email and recorded in the campaign report
            // with the address used, while zero writes nothing.
            if (eqResult != 0)
            {
                var logRecord = new List<string>();
                logRecord.Add($"Emailed to '{emailTo}'");
                await smartCampaign.SaveReportAsync(logRecord, ReportLevel.Success);
            }
        }
    }

    /// <summary>
    /// Gets the customer email from order.
    /// </summary>
    /// <param name="order">The order.</param>
    /// <returns>The customer email.</returns>
    private async Task<string> GetCustomerEmailAsync(Order order)
    {
        // A missing customer or a blank customer email falls through to the address lookups.
        var email = (await _customerService.GetCustomerByIdAsync(order.CustomerId))?.Email;

        // A BillingAddressId of 0 means no billing address, so that lookup is skipped.
        if (string.IsNullOrWhiteSpace(email) && order.BillingAddressId != 0)
        {
            email = (await _addressService.GetAddressByIdAsync(order.BillingAddressId))?.Email;
        }

        // The shipping address is tried last and only when the order has one. If all three sources
        // are blank, the blank or null value is returned and the caller stops.
        if (string.IsNullOrWhiteSpace(email) && order.ShippingAddressId.HasValue)
        {
            email = (await _addressService.GetAddressByIdAsync(order.ShippingAddressId.Value))?.Email;
        }

        return email;
    }

    /// <summary>
    /// Logs a message if debug mode is enabled.
    /// </summary>
    /// <param name="message">The message to log.</param>
    private async Task LogMessageAsync(string message)
    {
        // The flag is checked again here so that calls are safe without a guard. Callers still
        // test it first so they avoid building the message text.
        if (_showDebugInfo)
            await _allaVex.LogMessageAsync(message);
    }

    #endregion
}

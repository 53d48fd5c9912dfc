/*
 * Builds a filtered order query for one store and adds a shorter overload for queueing a campaign
 * email. Filter starts from the store's non-deleted orders and adds one condition per supplied
 * criterion. It skips criteria left at null, empty or zero. It joins billing addresses or order
 * items only when an email fragment or product id is given, and sorts by descending id. The
 * overload always passes skipExisting false and setCreationDateTime true.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

/// <summary>
/// Represents the SmartCampaign processing service
/// </summary>
public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
{
    #region Private Methods

    private IQueryable<Order> Filter(int storeId,
        string billingEmail = null,
        List<int> osIds = null,
        List<int> psIds = null,
        int customerId = 0,
        int productId = 0,
        DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null)
    {
        var o = _orderRepository.Table.Where(o => !o.Deleted && o.StoreId == storeId);

        if (customerId > 0)
            o = o.Where(o => o.CustomerId == customerId);

        // An empty list is treated like null, so it filters nothing rather than matching no
        // orders.
        if (osIds != null && osIds.Any())
            o = o.Where(o => osIds.Contains(o.OrderStatusId));

        if (psIds != null && psIds.Any())
            o = o.Where(o => psIds.Contains(o.PaymentStatusId));

        // Both date bounds are inclusive, so an order created exactly at either bound is kept.
        if (createdFromUtc.HasValue)
            o = o.Where(o => createdFromUtc.Value <= o.CreatedOnUtc);

        if (createdToUtc.HasValue)
            o = o.Where(o => createdToUtc.Value >= o.CreatedOnUtc);

        if (!string.IsNullOrEmpty(billingEmail))
        {
            o = o
                .Join(_addressRepository.Table, o => o.BillingAddressId, oba => oba.Id, (o, oba) => new { o, oba })
                .Where(o => !string.IsNullOrEmpty(o.oba.Email) && o.oba.Email.Contains(billingEmail))
                .Select(o => o.o);
        }

        if (productId > 0)
        {
            // Distinct is needed because an order with two lines of the same product would
            // otherwise appear twice after the join.
            o = o
                .Join(_orderItemRepository.Table, o => o.Id, oi => oi.OrderId, (o, oi) => new { o, oi })
                .Where(o => o.oi.ProductId == productId)
                .Select(o => o.o).Distinct();
        }

        return o.OrderByDescending(c => c.Id);
    }

    #endregion

    /// <summary>
    /// Inserts a queued email
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign</param>
    /// <param name="email">Email</param>
    /// <param name="store">Store</param>
    /// <param name="emailAccount">Email account</param>
    /// <param name="order">Order</param>
    /// <param name="sendImmediately">Send immediately flag</param>
    /// <returns>Saved queued email identifier</returns>
    public virtual async Task<int> SaveQueuedEmailAsync(SmartCampaign smartCampaign, string email, Store store, EmailAccount emailAccount = null, Order order = null, bool sendImmediately = false) => await SaveQueuedEmailAsync(smartCampaign: smartCampaign, email: email, store: store, emailAccount: emailAccount, order: order, sendImmediately: sendImmediately, skipExisting: false, setCreationDateTime: true);
}

/*
 * Decides whether the current customer may share an order on a given network and earn its bonus.
 * It resolves the work context, settings, reward point and discount services from the engine,
 * rejects missing, deleted or (when configured) unpaid orders, then looks for an existing reward
 * point entry or discount whose text is the template filled with the network name and order id;
 * any such match means the bonus was already granted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using MelveVo.Plugin.Misc.ShareYourOrder.Models;

namespace MelveVo.Plugin.Misc.ShareYourOrder.Extentions
{
    public static class OrderExtentions
    {
        #region Methods

        public static async Task<bool> CanOrderShareAsync(this Order order, string networkname)
        {
            if (order == null || order.Deleted)
                return false;

            var currentCustomer = await Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Core.IWorkContext>().GetCurrentCustomerAsync();
            var customerId = currentCustomer.Id;

            // Settings come from the order's own store, not the current store.
            var shareSettings = await Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Services.Configuration.ISettingService>().LoadSettingAsync<ShareYourOrderSettings>(order.StoreId);

            if (shareSettings.ShowForPaidOrder && order.PaymentStatus != PaymentStatus.Paid)
                return false;

            switch (shareSettings.BonusType)
            {
                case BonusTypeAdjustment.None:
                    return true;
                case BonusTypeAdjustment.RewardPoints:
                    var rewardPoints = await Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Services.Orders.IRewardPointService>().GetRewardPointsHistoryAsync(customerId);
                    // Comparison ignores case, so a message differing only in letter case still
                    // blocks sharing.
                    if (rewardPoints.Count(r => r.Message.Equals(string.Format(ShareYourOrderModel.RewardPointsTextTemplate, networkname, order.Id), StringComparison.InvariantCultureIgnoreCase)) > 0)
                        return false;
                    return true;
                // Every bonus type other than None and RewardPoints falls here. The search covers
                // all order-subtotal discounts, not only the current customer's.
                default:
                    var discounts = await Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Services.Discounts.IDiscountService>()
                        .GetAllDiscountsAsync(Nop.Core.Domain.Discounts.DiscountType.AssignedToOrderSubTotal);
                    if (discounts.Count(d => d.Name.Equals(string.Format(ShareYourOrderModel.DiscountTextTemplate, networkname, order.Id), StringComparison.InvariantCultureIgnoreCase)) > 0)
                        return false;
                    return true;
            }
        }

        #endregion
    }
}

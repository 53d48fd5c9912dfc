/*
 * Works out an email address for an order from its customer account and its billing and shipping
 * addresses, checking each source in turn and stopping at the first non-blank value. One path
 * prefers the customer's account email and returns the raw value, which may be null. The other
 * path reads only the order's addresses and returns a trimmed, lower-cased string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SmartCampaigns.Data;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Factories;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    #region Profile campaign

    public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
    {
        #region Other Methods
        /// <summary>
        /// Order of lookup is customer account, then billing address, then shipping address; the
        /// result is neither trimmed nor lower-cased.
        /// </summary>
        private async Task<string> GetCustomerEmailFromOrderAsync(Order order)
        {
            var email = (await _customerService.GetCustomerByIdAsync(order.CustomerId))?.Email;
            if (string.IsNullOrWhiteSpace(email) &&
                order.BillingAddressId != default)
                email = (await _addressService
                    .GetAddressByIdAsync(order.BillingAddressId))?.Email;
            // A missing or zero shipping address id is skipped, so no lookup is made for it.
            if (string.IsNullOrWhiteSpace(email) &&
                order.ShippingAddressId.HasValue &&
                order.ShippingAddressId.Value != 0)
                email = (await _addressService
                    .GetAddressByIdAsync(order.ShippingAddressId.Value))?.Email;
            return email;
        }

        private async Task<string> GetCustomerEmailFromOrderAddressesAsync(Order order)
        {
            if (order == null)
                throw new ArgumentNullException("");

            return await GetCustomerEmailByAddressIdsAsync(order.BillingAddressId, order.ShippingAddressId);
        }

        private async Task<string> GetCustomerEmailByAddressIdsAsync(int billingAddressId, int? shippingAddressId)
        {
            var email = "";
            // The shipping address is read only when a billing address id is set; with a billing
            // id of 0 the result is an empty string.
            if (billingAddressId != default)
            {
                email = (await _addressService
                    .GetAddressByIdAsync(billingAddressId))?.Email;
                if (string.IsNullOrWhiteSpace(email) &&
                    shippingAddressId.HasValue &&
                    shippingAddressId.Value != 0)
                    email = (await _addressService
                        .GetAddressByIdAsync(shippingAddressId.Value))?.Email;
            }
            return (email ?? "").Trim().ToLower();
        }

        #endregion
    }

    #endregion

}

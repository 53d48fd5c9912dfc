using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AutoMapper;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Models;
using LinqToDB;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Services.Tax;


namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
    {

        /// <summary>
        /// Returns the trimmed, lowercased address, redirected when asked. It returns null when the
        /// address is blank, invalid or unsubscribed in the store.
        /// </summary>
        private async Task<string> NormalizeAndValidateEmailAsync(string email, int storeId, bool applyRedirect)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;

            var normalized = email.Trim().ToLower();
            if (applyRedirect)
            {
                // The redirect map is loaded for this store before the lookup, so each store maps
                // addresses by its own redirects.
                await LoadUnsubscribeRedirectsAsync(storeId);
                var redirectedEmail = TryMapUnsubscribeEmail(normalized);
                if (!string.Equals(redirectedEmail, normalized, StringComparison.OrdinalIgnoreCase))
                {
                    if (_debug) await LogMessageAsync($"🔁 Unsubscribe redirect applied: {normalized} → {redirectedEmail}");
                    // The redirect target is trimmed and lowercased again, so later checks see the
                    // same form as an unredirected address.
                    normalized = redirectedEmail.Trim().ToLower();
                }
                redirectedEmail = null;
            }
            // Validation runs after the redirect, so the address that is checked is the one that
            // gets the mail.
            if (!CommonHelper.IsValidEmail(normalized))
            {
                if (_debug) await LogMessageAsync($"⚠️ Skipping invalid address: {normalized} store {storeId}");
                return null;
            }
            // ✅ Skip emails in unsubscribers
            var unsubscriber = await _unsubRepository.GetUnsubscriberByEmailandStoreIdAsync(normalized, storeId);
            // The unsubscribe lookup uses the redirected address, so an unsubscribed target blocks
            // mail meant for the old address.
            if (unsubscriber != null)
            {
                if (_debug) await LogMessageAsync($"🚫 Skipping unsubscribed email: {normalized} for store {storeId}");
                return null;
            }
            return normalized;
        }
    }
}

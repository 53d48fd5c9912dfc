/*
 * Decides whether a campaign email may go to a customer under a GDPR consent, and offers two small
 * helpers: one for loading order items and one for checking newsletter subscribers. The consent
 * check allows the email unless the campaign names a consent, consent checking is switched on both
 * in the email settings and in the store's GDPR settings, the consent still exists, and the
 * customer has refused it or the campaign mode needs an answer that is missing. Store GDPR flags,
 * consent existence and acceptance answers are kept in per-instance dictionaries. Each is read
 * from the database at most once per key.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using System.Text;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
    {
        private async Task<bool> passesEmailGdprConsentAsync(SmartCampaign smartCampaign, StringBuilder sb, int storeId, Customer customer = null)
        {
            const int noRequirement = 0;

            // A consent id of zero or below means the campaign has no consent gate, so the email
            // is allowed straight away.
            if (smartCampaign.RequiredGdprConsentId <= noRequirement)
                return true;

            // Campaigns of type AdminAfterOrderPaid are let through before any settings or consent
            // lookups are made.
            if (smartCampaign.SmartCampaignType == SmartCampaignType.AdminAfterOrderPaid)
                return true;

            if (!_externalEmailSettings.RespectGdprConsent)
            {
                if (_enableExtensiveLogging)
                    _ = sb.AppendLine("GDPR consent check skipped (externalEmailSettings.RespectGdprConsent = false).");
                return true;
            }

            if (!await isGdprEnabledForStoreAsync(storeId))
            {
                if (_enableExtensiveLogging)
                    _ = sb.AppendLine($"GDPR consent check skipped (GDPR not enabled in GdprSettings for store {storeId}).");
                return true;
            }

            // The existence of a consent is cached per consent id, so a deleted consent is looked
            // up only once and the gate stays open for every later recipient.
            if (!_consentExistsByIdCache.TryGetValue(smartCampaign.RequiredGdprConsentId, out var consentExists))
            {
                var consentDefinition = await _gdprService.GetConsentByIdAsync(smartCampaign.RequiredGdprConsentId);
                consentExists = consentDefinition != null;
                _consentExistsByIdCache[smartCampaign.RequiredGdprConsentId] = consentExists;
            }

            if (!consentExists)
            {
                if (_enableExtensiveLogging)
                    _ = sb.AppendLine($"GDPR consent definition {smartCampaign.RequiredGdprConsentId} no longer exists. Gate omitted (failing open).");
                return true;
            }

            // The answer stays null when no customer is passed, so such recipients are judged only
            // by the campaign's GdprConsentMode below.
            bool? acceptedValue = null;
            if (customer != null)
            {
                var cacheKey = (smartCampaign.RequiredGdprConsentId, customer.Id);
                // The cache is keyed by consent id and customer id together and also stores null
                // answers, so a customer who was never asked is not queried again.
                if (!_consentAcceptedCache.TryGetValue(cacheKey, out acceptedValue))
                {
                    acceptedValue = await _gdprService.IsConsentAcceptedAsync(smartCampaign.RequiredGdprConsentId, customer.Id);
                    _consentAcceptedCache[cacheKey] = acceptedValue;
                }
            }

            if (acceptedValue == true)
            {
                if (_enableExtensiveLogging)
                    _ = sb.AppendLine($"GDPR consent {smartCampaign.RequiredGdprConsentId} accepted for customer {customer?.Id ?? 0}.");
                return true;
            }

            // Only an explicit false blocks outright; null falls through to the mode rule.
            if (acceptedValue == false)
            {
                if (_enableExtensiveLogging)
                    _ = sb.AppendLine($"GDPR consent explicitly NOT accepted for customer {customer?.Id ?? 0}, consent {smartCampaign.RequiredGdprConsentId}.");
                return false;
            }

            // With AgreedOrNotAsked, a missing answer is allowed. In every other mode it is
            // blocked. For example, a call with no customer under AgreedRequired returns false.
            if (smartCampaign.GdprConsentMode == GdprConsentMode.AgreedOrNotAsked)
            {
                if (_enableExtensiveLogging)
                    _ = sb.AppendLine($"GDPR status unknown for customer {customer?.Id ?? 0}, consent {smartCampaign.RequiredGdprConsentId}. Mode AgreedOrNotAsked => allowing.");
                return true;
            }

            if (_enableExtensiveLogging)
                _ = sb.AppendLine($"GDPR status unknown for customer {customer?.Id ?? 0}, consent {smartCampaign.RequiredGdprConsentId}. Mode AgreedRequired => blocking.");
            return false;
        }

        /// <summary>
        /// Loads the store's GdprSettings once per store id and keeps the GdprEnabled flag in the
        /// cache for later calls.
        /// </summary>
        private async Task<bool> isGdprEnabledForStoreAsync(int storeId)
        {
            if (_gdprEnabledCache.TryGetValue(storeId, out var enabled))
                return enabled;

            var gdprSettings = await _settingService.LoadSettingAsync<GdprSettings>(storeId);
            enabled = gdprSettings.GdprEnabled;
            _gdprEnabledCache[storeId] = enabled;
            return enabled;
        }

        /// <summary>
        /// Returns the list it was given unchanged; it reads the order's items from the order
        /// service only when that list is null.
        /// </summary>
        public async Task<IList<OrderItem>> GetOrderItemsAsync(IList<OrderItem> orderItem, Order order)
        {
            orderItem ??= await _orderService.GetOrderItemsAsync(order.Id);

            return orderItem;
        }

        /// <summary>
        /// The active subscription list is loaded once, for the store of the first call, and reused
        /// by later calls whatever storeId they pass.
        /// </summary>
        private async Task<bool> isInSelectedSubscriberRangeAsync(string email, int storeId)
        {
            if (_nsls is null)
                _nsls = await _newsLetterSubscriptionService.GetAllNewsLetterSubscriptionsAsync(storeId: storeId);

            // The email must equal the stored subscription email exactly, including letter case.
            // Only an Active subscription counts.
            var nsuSubscriberEmail = _nsls.FirstOrDefault(x => x.Email == email);

            return nsuSubscriberEmail is not null && nsuSubscriberEmail.Active;
        }
    }
}

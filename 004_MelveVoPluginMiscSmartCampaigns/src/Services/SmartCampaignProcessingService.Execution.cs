/*
 * Sends smart campaign emails store by store in three ways: a bulk send, a test send to one
 * address, and a scheduled pass over several campaign types. Both send methods save the shared run
 * state (_processedEmails, _emailCache, _cachedStoreId), give it fresh values, and hand off to
 * narrower SendEmailsAsync overloads. A finally block puts the saved state back, so a run that
 * throws does not leave its values behind for the next caller. The scheduled pass calls
 * SendEmailsSmartCampaignAsync for each loaded campaign and keeps a last-run date for two of the
 * types.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Services.Customers;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Stores;
using System.Collections.Concurrent;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Localization;
using Nop.Services.Catalog;
using Nop.Services.Discounts;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Security;
using System.Text;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    /// <summary>
    /// Represents the service for processing smart campaigns.
    /// </summary>
    public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
    {
        /// <summary>
        /// Sends emails for a smart campaign.
        /// </summary>
        /// <param name="smartCampaign">The smart campaign.</param>
        /// <param name="manualEmails">The manual email addresses.</param>
        /// <returns>The number of emails sent.</returns>
        public async Task<int> SendEmailsAsync(SmartCampaign smartCampaign, IList<string> manualEmails)
        {
            ArgumentNullException.ThrowIfNull(smartCampaign);

            var stores = await GetStoresAsync(smartCampaign);
            // With no store to send to, it returns 0 before any shared state is touched.
            if (!stores.Any())
                return 0;

            // backup old values to restore it then
            var oldProcessedEmails = _processedEmails;
            // The new set is created once, before the store loop, so it is shared by every store
            // in this run.
            var oldEmailCache = _emailCache;
            var oldCachedStoreId = _cachedStoreId;

            // reset state for this run
            _processedEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _emailCache = null;
            // A null cache and a store id of -1 mean no cached data from an earlier run is taken
            // as valid for the first store here.
            _cachedStoreId = -1;

            try
            {
                var emailsSent = 0;
                foreach (var store in stores)
                {
                    // send emails for each store
                    emailsSent += await SendEmailsAsync(smartCampaign, store, manualEmails);
                }

                // The total is the sum of the per-store counts returned by the per-store overload.
                return emailsSent;
            }
            finally
            {
                // restore original values
                _processedEmails = oldProcessedEmails;
                _emailCache = oldEmailCache;
                // This runs even when a per-store send throws, so the caller's state always comes
                // back.
                _cachedStoreId = oldCachedStoreId;
            }
        }

        /// <summary>
        /// Sends test emails for a smart campaign.
        /// </summary>
        /// <param name="smartCampaign">The smart campaign.</param>
        /// <param name="email">The email address to send test emails to.</param>
        /// <returns>True if test emails were sent successfully; otherwise, false.</returns>
        public async Task<bool> SendTestEmailsAsync(SmartCampaign smartCampaign, string email)
        {
            ArgumentNullException.ThrowIfNull(smartCampaign);
            if (string.IsNullOrWhiteSpace(email))
                throw new ArgumentNullException(nameof(email));

            // The email account is looked up once and reused for every store.
            var emailAccount = await GetEmailAccountByIdAsync(smartCampaign);

            var stores = await GetStoresAsync(smartCampaign);
            if (!stores.Any())
                throw new ArgumentNullException("Plugins.MelveVo.SmartCampaigns.Promotion.NoValidStore");

            // The customer is looked up by the email as given. When none is found, the order stays
            // null for every store.
            var customer = await _customerService.GetCustomerByEmailAsync(email);

            var emailsSent = 0;
            var emailsSentSummary = new List<string>();

            // backup old values to restore it then
            var oldProcessedEmails = _processedEmails;
            var oldEmailCache = _emailCache;
            var oldCachedStoreId = _cachedStoreId;

            // reset state for this run
            _processedEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _emailCache = null;
            _cachedStoreId = -1;

            // The address is lowercased and trimmed once before it is resolved for each store.
            var email2 = email.ToLower().Trim();

            try
            {
                foreach (var store in stores)
                {
                    var to = await GetEmailAddressByCustomerIdAndStoreIdAsync(email2, store.Id, true);

                    // Stores where no address is resolved for this email are skipped.
                    if (string.IsNullOrWhiteSpace(to))
                        continue;

                    // don't send duplicates
                    if (_processedEmails.Contains(to))
                        continue;

                    // use the latest order of the customer in the store as a data source
                    Order order = null;

                    // Only these seven order-related types load an order. Every other type sends
                    // with a null order.
                    if (smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPaid
                        || smartCampaign.SmartCampaignType == SmartCampaignType.AdminAfterOrderPaid
                        || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPlaced
                        || smartCampaign.SmartCampaignType == SmartCampaignType.NotPaidOrder
                        || smartCampaign.SmartCampaignType == SmartCampaignType.AfterShipmentDelivered
                        || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderCompletion
                        || smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderDelivered)
                    {
                        // This picks the customer's newest order in the current store by
                        // CreatedOnUtc.
                        order = customer == null ? null : await GetOrdersQuery(store.Id, null, null, null, customer.Id, 0, null, null).OrderByDescending(o => o.CreatedOnUtc).FirstOrDefaultAsync();
                    }

                    // Each store whose send returns a non-zero result adds one, so the count is in
                    // stores, not messages.
                    if (await SendEmailsAsync(smartCampaign, to, store, emailAccount, order, true, true, false) != 0)
                    {
                        emailsSent++;
                    }
                }
            }
            finally
            {
                // restore original values
                _processedEmails = oldProcessedEmails;
                _emailCache = oldEmailCache;
                _cachedStoreId = oldCachedStoreId;
            }

            // When the campaign needs a GDPR consent and the settings respect consent, a note is
            // added before the sent summary.
            if (smartCampaign.RequiredGdprConsentId > 0 && _mainSettings.RespectGdprConsent)
                emailsSentSummary.Add("Plugins.MelveVo.SmartCampaigns.RequiredGdprConsentNotConsidered");
            emailsSentSummary.Add(string.Format("Plugins.MelveVo.SmartCampaigns.EmailsSentSummary", emailsSent));
            // The report is saved with Success level after the state has been restored, whatever
            // the count.
            await smartCampaign.SaveReportAsync(emailsSentSummary, ReportLevel.Success);

            // This is true when at least one store received a test email.
            return emailsSent > 0;
        }
        /// <summary>
        /// Runs the scheduled smart campaigns. It loads visible campaigns of six types, sends each
        /// one through SendEmailsSmartCampaignAsync, and writes one debug log at the end.
        /// </summary>
        public async Task ExecuteSmartCampaignsAsync()
        {
            //initialize sb
            var sbLogMessage = new StringBuilder();
            sbLogMessage.AppendLine($"SendEmails Smart Campaign");
            var smartCampaignTypes = new List<int> { (int)SmartCampaignType.AfterOrderPaid, (int)SmartCampaignType.BirthdayCongratulation, (int)SmartCampaignType.ExpiringRewardPoints, (int)SmartCampaignType.NotPaidOrder, (int)SmartCampaignType.AfterOrderCompletion, (int)SmartCampaignType.AfterOrderDelivered };
            // With a page size this large, all matching campaigns come back in a single page.
            var smartCampaigns = await _smartCampaignService.GetAllSmartCampaignsAsync(smartCampaignTypes, pageSize: int.MaxValue - 1, showHidden: false);
            if (smartCampaigns.Any())
            {
                foreach (var smartCampaign in smartCampaigns)
                {
                    // This stays null for types other than birthday and expiring reward points,
                    // and it is saved only for those two.
                    DateTime? dateOfLastRun = null;

                    if (smartCampaign.SmartCampaignType == SmartCampaignType.BirthdayCongratulation
                        || smartCampaign.SmartCampaignType == SmartCampaignType.ExpiringRewardPoints)
                    {
                        dateOfLastRun = await _genericAttributeService.GetAttributeAsync<DateTime?>(smartCampaign, DateOfLastRun);
                        // TimeSpan.Days truncates toward zero, so a last run within the past 24
                        // hours gives 0 and the campaign is skipped. For example, 10 hours ago
                        // gives -0.42 days, so Days is 0 and it is skipped, while 30 hours ago
                        // gives -1.25 days, so Days is -1 and it runs.
                        if (dateOfLastRun.HasValue && (dateOfLastRun.Value - DateTime.UtcNow).Days == 0)
                            continue;
                        // The stored time is taken before sending, so it marks when this pass
                        // started.
                        dateOfLastRun = DateTime.UtcNow;
                    }

                    var emailsSent = await SendEmailsSmartCampaignAsync(smartCampaign);

                    if (smartCampaign.SmartCampaignType == SmartCampaignType.BirthdayCongratulation
                        || smartCampaign.SmartCampaignType == SmartCampaignType.ExpiringRewardPoints)
                        await _genericAttributeService.SaveAttributeAsync(smartCampaign, DateOfLastRun, dateOfLastRun);

                    // Per-campaign counts are only collected in debug mode.
                    if (_debugMode)
                        sbLogMessage.AppendLine($"SmartCampaignId:{smartCampaign.Id}, emails sent : {emailsSent}");
                    
                }
                // The log is written once, after all campaigns, and only when at least one
                // campaign was loaded.
                if (_debugMode)
                    await LogMessageAsync(sbLogMessage.ToString());
            }
        }
    }
}

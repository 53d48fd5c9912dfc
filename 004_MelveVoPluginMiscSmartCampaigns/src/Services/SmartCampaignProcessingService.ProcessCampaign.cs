/*
 * Queues one smart campaign's emails for a store and returns how many sends were counted.
 * After-order campaigns for existing orders and not-paid-order campaigns search the store's orders
 * in a time window and check each order before sending. Every other type sends to an address list
 * built from the campaign, the store and the manual emails. Both paths skip addresses in the
 * shared _emailsAlreadyAdded set and count only nonzero send results. A report is saved only when
 * something was queued, and the trace in sb is logged only when logging is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
    {
        /// <summary>
        /// Throws when smartCampaign is null; store is used without a check, so it must not be
        /// null.
        /// </summary>
        public async Task<int> ProcessCampaignAsync(SmartCampaign smartCampaign,
            Store store,
            IList<string> manualEmails)
        {
            if (smartCampaign == null)
                throw new ArgumentNullException(nameof(smartCampaign));

            var sb = new StringBuilder();
            sb.AppendLine($"Start Processing campaign {smartCampaign.Id} {smartCampaign.SmartCampaignType}");

            var emailAccount = await GetEmailAccountByIdAsync(smartCampaign);

            var errors = new List<string>();
            var reportLevel = ReportLevel.Success;

            var counter = 0;
            // Per-run timing fields are reset here, before SetCheckTimeAsync runs for this store.
            _lastOrderCheckTime = 0;
            _lastSleepTime = DateTime.UtcNow;

            await SetCheckTimeAsync(store.Id);

            if ((smartCampaign.SmartCampaignType == SmartCampaignType.AfterOrderPlaced && smartCampaign.ForExistingOrders) ||
                smartCampaign.SmartCampaignType == SmartCampaignType.NotPaidOrder)
            {
                List<Order> orders = [];
                var lastCheck = GetLastCheckTime(smartCampaign);
                // The window ends _checkForNewOrdersAfter seconds after the last check time and
                // starts 15 minutes before it. The end is taken before the start is shifted, so
                // with a 10:00 check and 3600 seconds the search covers 09:45 to 11:00.
                var lastTime = lastCheck.AddSeconds(_checkForNewOrdersAfter);
                lastCheck = lastCheck.AddMinutes(-15);

                sb.AppendLine($"Get orders for store {store.Id}, from: {lastCheck}, to: {lastTime}");
                switch (smartCampaign.SmartCampaignType)
                {
                    case SmartCampaignType.AfterOrderPlaced:
                        // Pending, processing and complete orders all qualify, newest first.
                        orders = await SearchOrders(store.Id, orderStatusIds: [(int)OrderStatus.Pending, (int)OrderStatus.Processing, (int)OrderStatus.Complete], dateFromUtc: lastCheck, dateToUtc: lastTime)
                            .OrderByDescending(o => o.CreatedOnUtc).ToListAsync();
                        break;
                    case SmartCampaignType.NotPaidOrder:
                        // Only orders whose order status and payment status are both pending
                        // qualify.
                        orders = await SearchOrders(store.Id, orderStatusIds: [(int)OrderStatus.Pending], paymentStatusIds: [(int)PaymentStatus.Pending], dateFromUtc: lastCheck, dateToUtc: lastTime)
                            .OrderByDescending(o => o.CreatedOnUtc).ToListAsync();
                        break;
                }

                sb.AppendLine($"Orders found: {orders.Count}");
                foreach (var order in orders)
                {
                    var email = await GetEmailAddressToSendCampaign(order);
                    if (string.IsNullOrWhiteSpace(email)) continue;

                    // Correction may blank the address, so it is checked again. Duplicates are
                    // matched on the corrected form.
                    email = await CorrectEmailIfNeeded(email, store.Id, true);
                    if (string.IsNullOrWhiteSpace(email) || _emailsAlreadyAdded.Contains(email)) continue;

                    sb.AppendLine($"Checking if order {order.Id} for {email} processes");
                    if (!await CheckOneOrderAsync(smartCampaign, order, email))
                    {
                        sb.AppendLine("Order don't processed");
                        continue;
                    }

                    sb.AppendLine("Order is valid for campaign");
                    var result = await SendCampaignAsync(smartCampaign, email, store, emailAccount, order, false, true, true);
                    sb.AppendLine($"Send campaign result {result}");

                    // A zero result is not counted.
                    if (result == 0) continue;

                    counter++;
                }
            }
            else
            {
                var emails = await GetEmailsBySmartCampaignAsync(smartCampaign, store, manualEmails);
                sb.AppendLine($"Emails found: {emails.Count()}");

                foreach (var email in emails)
                {
                    var customer = await _customerService.GetCustomerByEmailAsync(email);
                    // Addresses with no customer record are still sent to; only known inactive or
                    // deleted customers are skipped.
                    if (customer != null && (!customer.Active || customer.Deleted))
                        continue;

                    if (_emailsAlreadyAdded.Contains(email))
                        continue;

                    var rs = await SendCampaignAsync(smartCampaign, email, store, emailAccount, null, false, true, true);

                    // A zero result is not counted, as in the order path.
                    if (rs == 0) continue;

                    counter++;
                }
            }

            sb.AppendLine($"Total emails queued: {counter}");

            if (counter > 0)
            {
                var storeInfo = store.Name;
                // A campaign with StoreId 0 also gets a message naming the store that received the
                // emails. The errors list carries these informational lines and is saved at
                // Success level.
                if (smartCampaign.StoreId == 0)
                    errors.Add(string.Format(DisplayMessages._CampaignToStore, storeInfo, counter));
                errors.Add(string.Format(DisplayMessages._CampaignQueued, counter));

                if (await _licenseService.GetLicenseStatusAsync() != LicenseStatus.Registered)
                    errors.Add(DisplayMessages._FreeVersionOneStoreOnly);

                await smartCampaign.SaveReportAsync(errors, reportLevel);
            }

            // The trace is written only when logging is enabled; the count is returned either way.
            if (!_allowLogging)
                return counter;

            await LogMessageAsync(sb.ToString());

            return counter;
        }
    }
}

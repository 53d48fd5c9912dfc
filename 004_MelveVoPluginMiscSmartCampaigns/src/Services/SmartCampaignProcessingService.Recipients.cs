/*
 * Builds the list of emails that a smart campaign will be sent to in one store. Each campaign type
 * first fills a dictionary that maps each email to the number of campaign products it matched. The
 * data comes from orders, shopping carts or wishlists, recently viewed products, customers,
 * newsletter subscribers, a manual list, birthdays or expiring reward points. An email then
 * survives only if its count reaches countProducts, it passes GetAllowedEmailAsync and
 * IsCustomerSubscribedAsync, and it is not a case-insensitive duplicate. Unregistered licences are
 * capped at 25 recipients. Role ids for campaigns under ACL are cached per campaign in a field
 * shared across calls.
 */
using System.Linq.Expressions;
using System.Text;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.ScheduleTasks;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services
{
    /// <summary>
    /// Represents a implementation of the smart campaign processing service
    /// </summary>
    public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
    {
        #region Utilities

        /// <summary>
        /// Prepares a list of emails of recipients for sending a smart campaign
        /// </summary>
        /// <param name="smartCampaign">Smart campaign</param>
        /// <param name="store">Store</param>
        /// <param name="manualEmails">Manually entered email addresses</param>
        /// <returns>The task result contains a list of email addresses as string</returns>
        public virtual async Task<IList<string>> GetRecipientEmailAddressesAsync(SmartCampaign smartCampaign, Store store, IList<string> manualEmails = null)
        {
            // Keys are candidate emails and values are how many distinct campaign products each
            // one matched. Types that do not match products store 1 for each email.
            Dictionary<string, int> recipientsDictionary = new();
            if (smartCampaign is null)
                throw new ArgumentNullException(nameof(smartCampaign));

            // By default countProducts equals the number of campaign products, so a product-based
            // email must match all of them. Several branches below lower it to 1.
            var smartCampaignProducts = await GetSmartCampaignProductsAsync(smartCampaign);
            var countProducts = smartCampaignProducts.Count();

            // A missing Registered role is treated as an error and raised as
            // ArgumentNullException.
            var customerRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName);

            if (customerRole is null)
                throw new ArgumentNullException(nameof(customerRole));

            // Used only by the ByAllCustomers and BirthdayCongratulation queries. By default it
            // limits them to registered customers.
            var customerRolesIds =  new[] { customerRole.Id };

            if (smartCampaign.SubjectToAcl)
            {
                // ACL role ids are fetched once per campaign id and kept for later calls, so a
                // change to the campaign's ACL is not seen by this instance afterwards.
                if(!_customerRolesIdsForSmartCampaigns.ContainsKey(smartCampaign.Id))
                    _customerRolesIdsForSmartCampaigns.Add(smartCampaign.Id,await _aclService.GetCustomerRoleIdsWithAccessAsync(smartCampaign.Id, nameof(SmartCampaign)));

                customerRolesIds = _customerRolesIdsForSmartCampaigns[smartCampaign.Id];
            }

            switch (smartCampaign.SmartCampaignType)
            {
                case SmartCampaignType.ByBuyersOfTheProduct:
                    // With ForAllProduct, any Complete or Processing order in the campaign's date
                    // window qualifies its email, and one match is enough.
                    if (smartCampaign.ForAllProduct)
                    {
                        countProducts = 1;

                        var ordersByBuyersOfTheProduct = await GetOrdersQuery(store.Id, null,
                            new List<int> { (int)OrderStatus.Complete, (int)OrderStatus.Processing }, null, 0, 0,
                            smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc)
                            .Select(order => new { order.BillingAddressId, order.ShippingAddressId })
                            .ToListAsync();

                        foreach (var order in ordersByBuyersOfTheProduct)
                        {
                            // The recipient email comes from the order's billing or shipping
                            // address.
                            var email = await GetAddressEmailAsync(order.BillingAddressId, order.ShippingAddressId);

                            if (string.IsNullOrWhiteSpace(email) || recipientsDictionary.ContainsKey(email))
                                continue;

                            recipientsDictionary.Add(email, 1);
                        }
                    }
                    else
                    {
                        // When the condition is "ProductId", one matched product is enough.
                        // Otherwise an email must match every product: with three products, an
                        // email that bought two has count 2 and is dropped.
                        if (smartCampaign.FiltersConditionBetweenProducts == nameof(ShoppingCartItem.ProductId))
                            countProducts = 1;

                        foreach (var sp in smartCampaignProducts)
                        {
                            // Tracks emails already counted for this product, so several orders of
                            // one product raise an email's count only once.
                            var notificationsToSent = new Dictionary<string, int>();

                            var ordersByProduct = await GetOrdersQuery(store.Id, null,
                                new List<int> { (int)OrderStatus.Complete, (int)OrderStatus.Processing }, null, 0, sp.ProductId,
                                smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc)
                                .Select(order => new { order.Id, order.BillingAddressId, order.ShippingAddressId })
                                .ToListAsync();

                            foreach (var order in ordersByProduct)
                            {
                                var email = await GetAddressEmailAsync(order.BillingAddressId, order.ShippingAddressId);

                                if (string.IsNullOrWhiteSpace(email) || notificationsToSent.ContainsKey(email))
                                    continue;

                                // When the campaign product has attributes, the order must contain
                                // an item of that product whose attributes the parser finds equal;
                                // otherwise the order is skipped.
                                if (!string.IsNullOrWhiteSpace(sp.AttributesXml))
                                {
                                    var orderItems = await _orderService.GetOrderItemsAsync(order.Id);

                                    var attributesMatch = false;
                                    foreach (var orderItem in orderItems.Where(item => item.ProductId == sp.ProductId))
                                    {
                                        if (await _productAttributeParser.AreProductAttributesEqualAsync(orderItem.AttributesXml, sp.AttributesXml, false, true))
                                        {
                                            attributesMatch = true;
                                            break;
                                        }
                                    }

                                    if (!attributesMatch)
                                        continue;
                                }

                                if (!recipientsDictionary.ContainsKey(email))
                                {
                                    recipientsDictionary.Add(email, 1);
                                }
                                else
                                {
                                    recipientsDictionary[email]++;
                                }

                                notificationsToSent.Add(email, 1);
                            }
                        }
                    }

                    break;

                case SmartCampaignType.ByNotBuyersOfTheProduct:
                    countProducts = 1;
                    // Campaign products are reduced to distinct product ids, and one non-purchase
                    // of any of them does not matter: a buyer of any listed product is excluded.
                    var products = smartCampaignProducts.Select(s => s.ProductId).Distinct().ToList();

                    var ordersByNotBuyersOfTheProduct = await GetOrdersQuery(store.Id, null,
                        new List<int> { (int)OrderStatus.Complete }, null, 0, 0,
                        smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc)
                        .Select(order => new { order.BillingAddressId, order.ShippingAddressId })
                        .ToListAsync();

                    // Candidates are the emails on Complete orders in the window. For each one a
                    // further query per product checks whether that email completed an order for
                    // it.
                    foreach (var order in ordersByNotBuyersOfTheProduct)
                    {
                        var email = await GetAddressEmailAsync(order.BillingAddressId, order.ShippingAddressId);

                        if (string.IsNullOrWhiteSpace(email) || recipientsDictionary.ContainsKey(email))
                            continue;

                        var allow = false;
                        foreach (var productId in products)
                        {
                            if (await GetOrdersQuery(store.Id, email, new List<int> { (int)OrderStatus.Complete }, null, 0, productId, smartCampaign.StartDateTimeUtc, smartCampaign.EndDateTimeUtc).AnyAsync())
                            {
                                allow = true;
                                break;
                            }
                        }

                        // The flag is true when a purchase was found, so only emails with no
                        // completed order for any listed product are added.
                        if (!allow)
                            recipientsDictionary.Add(email, 1);
                    }
                    break;

                case SmartCampaignType.ByCustomerHasTheProductInTheCart:
                case SmartCampaignType.ByCustomerHasTheProductInTheWishlist:
                case SmartCampaignType.AbandonedCarts:
                case SmartCampaignType.WishlistReminder:
                    // Cart and wishlist based types all begin from the date computed by
                    // GetAbandonmentDateTimeUtc.
                    var startDateTimeUtc = GetAbandonmentDateTimeUtc(smartCampaign);

                    if (_showDebugInfo)
                    {
                        await LogMessageAsync($"From {startDateTimeUtc} to {startDateTimeUtc.AddSeconds(_countRecipientsToSend)}");
                    }

                    if (smartCampaign.ForAllProduct)
                    {
                        countProducts = 1;

                        // With ForAllProduct, every distinct customer with a matching cart item is
                        // a candidate, and one match is enough.
                        var customersIds = await GetShoppingCartItemsQuery(smartCampaign, store, 0, startDateTimeUtc)
                        .Select(x => x.CustomerId)
                        .Distinct()
                        .ToListAsync();

                        foreach (var customerId in customersIds)
                        {

                            var customer = await _customerService.GetCustomerByIdAsync(customerId);
                            // Only existing registered customers with a non-blank email are used,
                            // and the email is trimmed before use.
                            if (customer is null || !await _customerService.IsRegisteredAsync(customer))
                                continue;

                            if (!string.IsNullOrWhiteSpace(customer.Email))
                            {
                                var email = customer.Email.Trim();
                                if (!recipientsDictionary.ContainsKey(email))
                                {
                                    recipientsDictionary.Add(email, 1);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (smartCampaign.FiltersConditionBetweenProducts == nameof(ShoppingCartItem.ProductId))
                            countProducts = 1;

                        foreach (var sp in smartCampaignProducts)
                        {
                            // As in the order branch, each email is counted at most once per
                            // campaign product, even if the customer has several matching cart
                            // items.
                            var notificationsToSent = new Dictionary<string, int>();

                            var customersIdAndAttributes = await GetShoppingCartItemsQuery(smartCampaign, store, sp.ProductId, startDateTimeUtc)
                            .Select(x => new { x.CustomerId, x.AttributesXml })
                            .ToListAsync();

                            foreach (var customerIdAndAttributes in customersIdAndAttributes)
                            {

                                var customer = await _customerService.GetCustomerByIdAsync(customerIdAndAttributes.CustomerId);
                                if (customer is null || !await _customerService.IsRegisteredAsync(customer))
                                    continue;

                                if (string.IsNullOrWhiteSpace(customer.Email))
                                    continue;

                                var email = customer.Email.Trim();
                                if (notificationsToSent.ContainsKey(email))
                                    continue;

                                // A campaign product with attributes needs a cart item whose
                                // attributes equal them; items of the same product with other
                                // attributes are skipped.
                                if (!string.IsNullOrWhiteSpace(sp.AttributesXml) && !await _productAttributeParser.AreProductAttributesEqualAsync(customerIdAndAttributes.AttributesXml, sp.AttributesXml, false, true))
                                    continue;

                                if (!recipientsDictionary.ContainsKey(email))
                                {
                                    recipientsDictionary.Add(email, 1);
                                }
                                else
                                {
                                    recipientsDictionary[email]++;
                                }

                                notificationsToSent.Add(email, 1);
                            }
                        }
                    }

                    break;

                case SmartCampaignType.ByCustomerRecentlyViewedProducts:
                    recipientsDictionary = (await GetCustomersEmailBasedOnRecentlyViewedProducts(smartCampaign.Id, store.Id)).ToDictionary(t => t, t => 1);
                    break;

                case SmartCampaignType.ByAllCustomers:
                    countProducts = 1;
                    // Active customers in the selected roles with a non-blank email are kept. The
                    // trimmed emails are made distinct here with letter case still counted.
                    var customers = await _customerService.GetAllCustomersAsync(customerRoleIds: customerRolesIds);

                    recipientsDictionary = customers.Where(c => c.Active && !string.IsNullOrWhiteSpace(c.Email)).Select(c => c.Email.Trim()).Distinct()
                        .ToDictionary(t => t, t => 1);
                    break;

                case SmartCampaignType.ByAllNewsSubscribers:
                    countProducts = 1;
                    var newsLetterSubscriptions = await _newsLetterSubscriptionService.GetAllNewsLetterSubscriptionsAsync(storeId: store.Id, isActive: true);

                    recipientsDictionary = newsLetterSubscriptions.Where(c => !string.IsNullOrWhiteSpace(c.Email)).Select(c => c.Email.Trim()).Distinct()
                        .ToDictionary(t => t, t => 1);
                    break;

                case SmartCampaignType.ByManualEmailList:
                    countProducts=1;

                    // A null manual list is treated as empty. Blank entries are dropped, entries
                    // are trimmed, and duplicates are removed without regard to letter case.
                    var emailList = (manualEmails ?? new List<string>())
                        .Where(e => !string.IsNullOrWhiteSpace(e))
                        .Select(e => e.Trim())
                        .Distinct(StringComparer.OrdinalIgnoreCase);

                    recipientsDictionary = emailList.ToDictionary(t => t, t => 1);
                    break;

                case SmartCampaignType.BirthdayCongratulation:
                    // The target day is DaysBeforeBirthday days ahead in UTC, and customers are
                    // matched on day and month of birth only. For example, with an offset of 3 on
                    // 10 March, customers born on 13 March are selected.
                    var birthdayDate = DateTime.UtcNow.AddDays(smartCampaign.DaysBeforeBirthday);

                    if (_showDebugInfo)
                    {
                        await LogMessageAsync($"Expected birthdays for: {birthdayDate}");
                    }

                    var customers2 = await _customerService.GetAllCustomersAsync(dayOfBirth: birthdayDate.Day, monthOfBirth: birthdayDate.Month, customerRoleIds: customerRolesIds);

                    recipientsDictionary = customers2.Where(c => c.Active && !c.Deleted && !string.IsNullOrWhiteSpace(c.Email)).Select(c => c.Email.Trim()).Distinct()
                        .ToDictionary(t => t, t => 1);
                    break;

                case SmartCampaignType.ExpiringRewardPoints:

                    // The date is cut to midnight UTC and moved DaysBeforeBirthday days ahead.
                    // Points whose EndDateUtc falls within that one-day span and that still have
                    // ValidPoints above zero are selected.
                    var pointDate = DateTime.UtcNow;
                    pointDate = new DateTime(pointDate.Year, pointDate.Month, pointDate.Day);
                    pointDate = pointDate.AddDays(smartCampaign.DaysBeforeBirthday);

                    if (_showDebugInfo)
                    {
                        await LogMessageAsync($"Will expire points until: {pointDate}");
                    }

                    // These services are resolved from the engine container at call time instead
                    // of being injected.
                    var rewardPointsHistoryRepository = EngineContext.Current.Resolve<IRepository<RewardPointsHistory>>();
                    var customerRepository = EngineContext.Current.Resolve<IRepository<Customer>>();

                    var rewardPointsSettings = await EngineContext.Current.Resolve<ISettingService>().LoadSettingAsync<RewardPointsSettings>(store.Id);
                    var rewardPointsQuery = rewardPointsHistoryRepository.Table.Where(rph => rph.EndDateUtc >= pointDate && rph.EndDateUtc < pointDate.AddDays(1) && rph.ValidPoints > 0);
                    // Points are filtered by store unless the reward point settings pool points
                    // across all stores.
                    if (!rewardPointsSettings.PointsAccumulatedForAllStores)
                    {
                        rewardPointsQuery = rewardPointsQuery.Where(rph => rph.StoreId == store.Id);
                    }

                    // A single query picks active, non-deleted customers with an email who own at
                    // least one matching reward points record.
                    var recipientsFilteredByRewardPointsDictionary = await (customerRepository.Table.Where(
                            c => rewardPointsQuery.Any(rph => rph.CustomerId == c.Id) && c.Active && !c.Deleted
                                 && c.Email != null
                        ))
                        .Select(c => c.Email.Trim()).Distinct().ToDictionaryAsync(t => t, t => 1);

                    recipientsDictionary = recipientsFilteredByRewardPointsDictionary;
                    break;
            }

            var result = new List<string>();
            // The list keeps the order in which emails were accepted. The case-insensitive set
            // stops two spellings of one address from both being sent.
            var resultDictionary = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var recipientAndCountMatches in recipientsDictionary)
            {
                // Drops emails that matched fewer campaign products than countProducts requires.
                if (string.IsNullOrWhiteSpace(recipientAndCountMatches.Key) ||
                    recipientAndCountMatches.Value < countProducts) continue;

                // The email used for sending is the one returned by GetAllowedEmailAsync. A blank
                // result drops the recipient.
                var email = await GetAllowedEmailAsync(recipientAndCountMatches.Key, store.Id, true);
                if (string.IsNullOrWhiteSpace(email) || resultDictionary.Contains(email))
                    continue;

                // The subscription check gets no customer object, so it works from the email and
                // store alone.
                if (await IsCustomerSubscribedAsync(smartCampaign, email, null, store.Id))
                {
                    resultDictionary.Add(email);
                    result.Add(email);
                }
            }

            if (_showDebugInfo)
            {
                var logItems = new StringBuilder();
                logItems.AppendLine($"Campaign ({smartCampaign.Id}) sending emails:");
                foreach (var logItem in result)
                {
                    logItems.AppendLine($"Exists email: {logItem}");
                }
                await LogMessageAsync(logItems.ToString());
            }

            // For a licence that is not registered, only the first 25 accepted emails are kept.
            if ((await _licenseService.GetLicenseStatusAsync()) != LicenseStatus.Registered && result.Count() > 25)
            {
                result = result.Take(25).ToList();
            }

            return result;
        }
        #endregion
    }
}

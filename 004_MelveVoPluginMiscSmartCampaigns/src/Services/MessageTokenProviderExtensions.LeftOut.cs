// Left out of the build (see README): the methods of another product that stood in MessageTokenProviderExtensions.cs;
// they read types and members this part does not have, and nothing calls them.
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain.Enums;
using MelveVo.Plugin.Misc.SmartCampaigns.Extensions;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;
public static partial class MessageTokenProviderExtensions
{
    /// <summary>
    /// With an order, only order tokens are added (language id 0); without one, customer tokens are
    /// added, and for the account-abandonment type cart tokens are added first. Body tokens are
    /// added last in both cases, so they can use what came before.
    /// </summary>
    public static async Task AddSmartCampaignTokensAsync(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens,
        string email, SmartCampaign smartCampaign, Store store, Customer customer, Order order = null)
    {
        if (order != null)
        {
            await messageTokenProvider.AddOrderTokensAsync(tokens, order, 0);
        }
        else
        {
            if (smartCampaign.CampaignType == SmartCampaignType.AccountAbondonment)
            {
                var visitorLogDB = EngineContext.Current.Resolve<IRepository<VisitorLog>>();
                // Takes the newest log by CreatedOnUtc for this customer and store that holds cart
                // details; with none, no cart tokens are added.
                var visitorLog = visitorLogDB.Table.Where(x => x.UserId == customer.Id && x.StoreId == store.Id && !string.IsNullOrWhiteSpace(x.AbandonedCartDetails))
                    .OrderByDescending(x => x.CreatedOnUtc).FirstOrDefault();
                if (visitorLog is not null)
                {
                    // A JSON parse that yields null also skips the cart tokens.
                    var abandonedCartDetails = JsonExtension.FromJson<AbandonedCartDetails>(visitorLog.AbandonedCartDetails);
                    if (abandonedCartDetails is not null)
                    {
                        abandonedCartDetails.PopulateAbandonedCartTokens(tokens, store);
                    }
                }
            }

            await messageTokenProvider.AddCustomerTokensAsync(tokens, customer);
        }

        await messageTokenProvider.AddSmartCampaignBodyTokensAsync(tokens, smartCampaign, customer, store, order);
    }

    /// <summary>
    /// The e-mail token is always added; the subscription lookup runs only when the body uses one
    /// of the three subscription placeholders, which saves the queries otherwise.
    /// </summary>
    public static async Task AddSubscriptionTokensAsync(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens, 
        string email, string body, Store store)
    {
        var url = store.Url;

        tokens.Add(new Token("NewsLetterSubscription.Email", email));

        if (body.Contains("%NewsLetterSubscription.AnyOfTheAbove%") || body.Contains("%NewsLetterSubscription.ActionFlag%") || body.Contains("%NewsLetterSubscription.ResubscribeLink%"))
        {
            var _newsLetterSubscriptionTypeService = EngineContext.Current.Resolve<INewsLetterSubscriptionTypeService>();
            var newsLetterSubscriptionService = EngineContext.Current.Resolve<INewsLetterSubscriptionService>();
            // Only subscription types ticked by default for the store are kept, and the first of
            // them is used.
            var newsLetterSubscriptionTypes = (await _newsLetterSubscriptionTypeService.GetAllNewsLetterSubscriptionTypesAsync(store.Id)).Where(type => type.TickedByDefault).ToList();
            var subscriptionType = newsLetterSubscriptionTypes.FirstOrDefault();

            var subscription = await newsLetterSubscriptionService.GetNewsLetterSubscriptionsByEmailAsync(email, store.Id);
            NewsLetterSubscription? newsLetterSubscription = null;
            if (subscriptionType != null)
            {
                // The subscription must belong to that type; with no such type or no matching
                // subscription, the three link tokens are added with empty values.
                newsLetterSubscription = subscription.FirstOrDefault(s => s.TypeId == subscriptionType.Id);
            }
            if (newsLetterSubscription != null)
            {
                // Both links are built from the subscription's Guid and differ only in the action
                // value; ActionFlag carries the resubscribe link.
                var unsubscribeLink = RouteUrlAbsolute(store, Defaults.GetTokenActionRouteName, new { token = newsLetterSubscription.NewsLetterSubscriptionGuid, action = "unsubscribe" });
                tokens.Add(new Token("NewsLetterSubscription.UnsubscribeLink", unsubscribeLink, true));
                var resubscribeLink = RouteUrlAbsolute(store, Defaults.GetTokenActionRouteName, new { token = newsLetterSubscription.NewsLetterSubscriptionGuid, action = "resubscribe" });
                tokens.Add(new Token("NewsLetterSubscription.ResubscribeLink", resubscribeLink, true));
                tokens.Add(new Token("NewsLetterSubscription.ActionFlag", resubscribeLink, true));
            }
            else
            {
                tokens.Add(new Token("NewsLetterSubscription.UnsubscribeLink", string.Empty, true));
                tokens.Add(new Token("NewsLetterSubscription.ResubscribeLink", string.Empty, true));
                tokens.Add(new Token("NewsLetterSubscription.ActionFlag", string.Empty, true));
            }

        }
    }

    /// <summary>
    /// Builds an HTML table of the customer's reward point entries, with a grand total row, and
    /// adds it as the CouponCode token.
    /// </summary>
    public static async Task AddRewardPointExpiringTokensAsync(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens, 
        SmartCampaign smartCampaign, Store store, Customer customer)
    {
        var rewardPointService = EngineContext.Current.Resolve<IRewardPointService>();
        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
        var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>(); ;

        var minIndex = smartCampaign.RewardPointMinIndex;
        var maxIndex = smartCampaign.RewardPointMaxIndex;
        var expireDate = smartCampaign.RewardPointExpireDate;

        var sinceDateUTC = default(DateTime?);
        var untilDateUTC = default(DateTime?);

        // Today covers the current day in the store's time zone, from midnight to 23:59:59,
        // converted to UTC. Selected uses the campaign's expire date for the same one-day window,
        // without time zone conversion.
        switch (smartCampaign.RewardPointFilter)
        {
            case RewardPointFilterType.Today:
                var storeTimeZone = await store.GetStoreTimeZoneAsync();
                var endDate = DateTime.UtcNow.ConvertToUserTime(storeTimeZone).Date;
                sinceDateUTC = endDate.ConvertToUtcTime();
                untilDateUTC = endDate.AddDays(1).AddSeconds(-1).ConvertToUtcTime();
                break;
            case RewardPointFilterType.Selected:
                sinceDateUTC = expireDate;
                untilDateUTC = expireDate.AddDays(1).AddSeconds(-1);
                break;
            default:
                break;
        }

        var rewardPoints = (await rewardPointService.GetRewardPointsHistoryAsync(customerId: customer.Id, storeId: store.Id,
                showNotActivated: false)).ToList();
        // Keeps only the entries whose EndDateUtc falls inside that window.
        rewardPoints = rewardPoints.Where(rewardPoint => rewardPoint.EndDateUtc >= sinceDateUTC && rewardPoint.EndDateUtc <= untilDateUTC).ToList();

        // AllLimited orders the entries by EndDateUtc, newest first, and keeps the first
        // RewardPointsNumber of them; a non-numeric value keeps 1.
        if (smartCampaign.RewardPointFilter == RewardPointFilterType.AllLimited)
        {
            rewardPoints = [.. rewardPoints.OrderByDescending(rewardPoint => rewardPoint.EndDateUtc)];
            if (!int.TryParse(smartCampaign.RewardPointsNumber, out var takeCount))
                takeCount = 1;

            rewardPoints = [.. rewardPoints.Take(takeCount)];
        }

        // Plain raw string rather than interpolated, so {tableBodyHTML} and {grandTotalText} stay
        // as literal placeholders for the Replace calls below.
        var tableHTML = """
            <table style="border: .5px solid black; border-collapse: collapse;">
                <tr>
                    <th style="border: .5px solid black; border-collapse: collapse; padding: 5px; text-align: left;">Usage</th>
                    <th style="border: .5px solid black; border-collapse: collapse; padding: 5px; text-align: left;">End Date</th>
                </tr>
                {tableBodyHTML}
                <tr>
                    <td style="border: .5px solid black; border-collapse: collapse; padding: 5px; text-align: left;">Grand Total</td>
                    <td style="border: .5px solid black; border-collapse: collapse; padding: 5px; text-align: left;">{grandTotalText}</td>
                </tr>
            </table>
            """;
        var tableBodyHTML = "";
        var grandTotal = 0;
        foreach (var rewardPoint in rewardPoints)
        {
            var index = rewardPoint.Points;
            // Filters other than AllLimited skip entries whose Points lie outside the campaign's
            // inclusive min..max range; AllLimited ignores that range.
            if (smartCampaign.RewardPointFilter != RewardPointFilterType.AllLimited)
            {
                if (index < minIndex || index > maxIndex)
                    continue;
            }

            // The grand total sums only the rows that were written, e.g. shown entries of 50 and
            // 30 give 80.
            grandTotal += index;

            // Points are rendered through the price formatter, and an entry without an end date
            // shows "N/A".
            var usageHistoryInCustomerCurrency = await priceFormatter.FormatPriceAsync(index);
            var expireDateFormatted = rewardPoint.EndDateUtc == null ? "N/A" : rewardPoint.EndDateUtc.Value.ToString();
            tableBodyHTML += $"""
                <tr>
                    <td style="border: .5px solid black; border-collapse: collapse; padding: 5px; text-align: left;">{usageHistoryInCustomerCurrency}</td>
                    <td style="border: .5px solid black; border-collapse: collapse; padding: 5px; text-align: left;">{expireDateFormatted}</td>
                </tr>
                """;
        }

        // Fills both placeholders; the total passes through the same price formatter as the rows.
        tableHTML = tableHTML.Replace("{tableBodyHTML}", tableBodyHTML)
            .Replace("{grandTotalText}", await priceFormatter.FormatPriceAsync(grandTotal));

        tokens.Add(new Token("CouponCode", tableHTML, true));
    }
}

/*
 * Extension methods that add message-template tokens for campaign emails: an unsubscribe link,
 * reward-point figures, and empty customer placeholders for recipients without a customer record.
 * Services are resolved from EngineContext on each call rather than injected. The reward-point
 * amount relies on GetWorkingCurrencyAsync to choose the currency its figure is shown in. Store
 * URLs are joined with route paths to build absolute links.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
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
using Nop.Services.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Routing;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;
public static partial class MessageTokenProviderExtensions
{
    /// <summary>
    /// Picks a currency by a fallback chain: the customer's CurrencyId among the store's
    /// currencies, then the current working language's default currency, then the store's first
    /// currency, then the first currency overall; returns null only if none exist.
    /// </summary>
    public static async Task<Currency> GetWorkingCurrencyAsync(this Customer customer, int storeId)
    {
        var workContext = EngineContext.Current.Resolve<IWorkContext>();
        // Without a customer, the current request's working currency is used instead of the store
        // lookup.
        if (customer == null)
            return await workContext.GetWorkingCurrencyAsync();

        var currencyService = EngineContext.Current.Resolve<ICurrencyService>();
        var genericAttributeService = EngineContext.Current.Resolve<IGenericAttributeService>();
        var storeCurrencyId = customer.CurrencyId;
        var allStoreCurrencies = await currencyService.GetAllCurrenciesAsync(storeId: storeId);
        var workingCurrency = allStoreCurrencies
            .FirstOrDefault(currency => currency.Id == storeCurrencyId)
            ?? (await workContext.GetWorkingLanguageAsync() is Language language
                ? allStoreCurrencies.FirstOrDefault(x => x.Id == language.DefaultCurrencyId)
                : null)
            ?? allStoreCurrencies.FirstOrDefault()
            ?? (await currencyService.GetAllCurrenciesAsync()).FirstOrDefault();

        return workingCurrency;
    }
    /// <summary>
    /// Gets an absolute URL of the store: its address and the path, whose {name} parts are filled from the values
    /// </summary>
    private static string GetStoreUrl(Store store, string path, object? values)
    {
        // Each public property of values replaces its {Name} placeholder with the URL-escaped
        // value, so new { id = 5 } turns "/c/{id}" into "/c/5"; a null property becomes empty, and
        // a null values object leaves the path unchanged.
        foreach (var property in values?.GetType().GetProperties() ?? [])
            path = path.Replace("{" + property.Name + "}", Uri.EscapeDataString(property.GetValue(values)?.ToString() ?? ""));
        return new Uri(new Uri(store.Url), path).AbsoluteUri;
    }

    private static string RouteUrlAbsolute(Store httpContext, string? routeName = null, object? values = null)
    {
        // An absolute link cannot be built without the store's base URL.
        if (string.IsNullOrEmpty(httpContext.Url))
            throw new Exception("Base URL is not defined");

        var pageLink = EngineContext.Current.Resolve<LinkGenerator>().GetPathByRouteValues(routeName, values);
        // A route path beginning with a slash resolves against the host root, so any sub-path in
        // the store URL is dropped.
        var uri = new Uri(new Uri(httpContext.Url), pageLink);
        return uri.AbsoluteUri;
    }


    /// <summary>
    /// Adds the unsubscribe link token; a blank email still adds the token with an empty value so
    /// the placeholder resolves.
    /// </summary>
    public static Task AddSmartSubscriptionTokensAsync(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens,
        string email, Store store)
    {
        var actionUrl = "";
        if (!string.IsNullOrWhiteSpace(email))
        {
            // The email travels hex-encoded as the route value rather than in plain text.
            actionUrl = RouteUrlAbsolute(store, Defaults.UnsubscribeActionRouteName, new { email = HexadecimalEncoding.ToHexString(email) });
        }
        // The true flag keeps the URL from being HTML-encoded when inserted.
        tokens.Add(new Token("NewsLetterSubscription.ActionUrl", actionUrl, true));


        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds balance, remaining-to-minimum and formatted amount tokens; with no customer the same
    /// three keys are added empty.
    /// </summary>
    public static async Task AddRewardPointTotalTokensAsync(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens, Store store, Customer customer)
    {
        if (customer is not null)
        {
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            var rewardPointService = EngineContext.Current.Resolve<IRewardPointService>();
            var orderTotalCalculationService = EngineContext.Current.Resolve<IOrderTotalCalculationService>();
            var currencyService = EngineContext.Current.Resolve<ICurrencyService>();
            var priceFormatter = EngineContext.Current.Resolve<IPriceFormatter>();

            var rewardPointsSettings = await settingService.LoadSettingAsync<RewardPointsSettings>(store.Id);
            var rewardPointsBalance = await rewardPointService.GetRewardPointsBalanceAsync(customer.Id, store.Id);
            tokens.Add(new Token("Customer.RewardPointsBalance", rewardPointsBalance.ToString()));
            // The result goes negative once the balance passes the minimum: a minimum of 100 and a
            // balance of 150 give "-50".
            tokens.Add(new Token("Customer.RemainingAmountToEarnASignupReward", (rewardPointsSettings.MinimumRewardPointsToUse - rewardPointsBalance).ToString()));

            var rewardPointsAmount = string.Empty;
            var rewardPointsAmountBase = await orderTotalCalculationService.ConvertRewardPointsToAmountAsync(rewardPointsBalance);
            // The amount token stays empty when the points are worth nothing or no currency is
            // found.
            if (rewardPointsAmountBase > decimal.Zero)
            {
                var currency = await customer.GetWorkingCurrencyAsync(store.Id);
                if (currency is not null)
                {
                    // The base amount is in the primary store currency, so it is converted before
                    // formatting with the currency shown.
                    var rewardPointsAmountInCustomerCurrency = await currencyService.ConvertFromPrimaryStoreCurrencyAsync(rewardPointsAmountBase, currency);
                    rewardPointsAmount = await priceFormatter.FormatPriceAsync(rewardPointsAmountInCustomerCurrency, true, currency);
                }
            }
            tokens.Add(new Token("Customer.RewardPointsAmount", rewardPointsAmount));
        }
        else
        {
            tokens.Add(new Token("Customer.RewardPointsBalance", string.Empty));
            tokens.Add(new Token("Customer.RemainingAmountToEarnASignupReward", string.Empty));
            tokens.Add(new Token("Customer.RewardPointsAmount", string.Empty));
        }
    }

    /// <summary>
    /// Fills customer placeholders with empty values for recipients known only by email, keeping
    /// the email itself.
    /// </summary>
    public static void AddEmptyCustomerTokens(this IMessageTokenProvider messageTokenProvider, IList<Token> tokens, string email)
    {
        // A null email becomes an empty value.
        tokens.Add(new Token("Customer.Email", email ?? string.Empty));
        foreach (var token in new string[] { "Customer.FirstName", "Customer.FullName", "Customer.LastName", "Customer.Username", "Customer.VendorName", "Customer.VendorEmail"
            , "Customer.PasswordRecoveryURL" })
        {
            tokens.Add(new Token(token, string.Empty));
        }
        tokens.Add(new Token("Customer.PasswordRecoveryURL", string.Empty, true));
    }
}

/*
 * Decides whether an email address qualifies for a smart campaign by running a fixed sequence of
 * gates and returning false at the first one that fails. The customer is looked up by email,
 * falling back to the order's customer, then checked against the campaign's ACL, subscriber-only
 * flag, limitations and one-email-per-address rule. Only after these gates pass are the campaign's
 * requirements loaded from the static cache and evaluated from their Root entry. When Debug is on,
 * each step appends to one StringBuilder that is logged once on whichever path ends the call.
 */
using System.Text;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Infrastructure.Cache;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

/// <summary>
/// Represents the smart campaign processing service
/// </summary>
public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
{
    #region Methods

    /// <summary>
    /// Process the specified smart campaign for the given email
    /// </summary>
    /// <param name="smartCampaign">The smart campaign to be processed</param>
    /// <param name="email">The email address to be qualified</param>
    /// <param name="order">The order after payment</param>
    /// <param name="storeId">The store identifier</param>
    /// <returns>True if the email qualifies for the smart campaign; False otherwise</returns>
    public async Task<bool> QualifySmartCampaignByEmailAsync(SmartCampaign smartCampaign, string email, Order order, int storeId)
    {
        // A null campaign or blank email throws before any lookup, while a null order is accepted
        // and only skips the fallback customer lookup.
        if (smartCampaign is null)
            throw new ArgumentNullException(nameof(smartCampaign));

        if (string.IsNullOrWhiteSpace(email))
            throw new ArgumentNullException(nameof(email));

        StringBuilder sb = new();

        if (Debug)
            sb.AppendLine($"New qualify with SmartCampaignId={smartCampaign.Id}, SmartCampaignEmail={email}");

        // The email match wins; the order's customer is used only when no account matches the
        // email, so the customer may still be null afterwards.
        var customer = await _customerService.GetCustomerByEmailAsync(email);
        if (customer is null && order is not null)
            customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);

        //subject to ACL
        if (smartCampaign.SubjectToAcl)
        {
            // Without a customer there is no role set to authorize, so ACL is decided by whether
            // the guest role is among the roles allowed for the campaign.
            if (customer is null)
            {
                // Allowed role ids are memoized per campaign id in a field dictionary, so later
                // calls on the same service instance reuse the first ACL lookup instead of
                // querying again.
                if (!_campaignsCustomerRoleMappings.ContainsKey(smartCampaign.Id))
                {
                    _campaignsCustomerRoleMappings.Add(smartCampaign.Id,
                        await _aclService.GetCustomerRoleIdsWithAccessAsync(smartCampaign.Id, nameof(SmartCampaign)));
                }

                if (!_campaignsCustomerRoleMappings[smartCampaign.Id].Contains(_guestCustomerRole.Id))
                {
                    if (Debug)
                    {
                        sb.AppendLine($"Customer is a guest and the campaign has ACL enabled, not authorized for this campaign");
                        await LogMessageAsync(sb.ToString());
                    }

                    return false;
                }
            }
            else
            {
                var authorized = await _aclService.AuthorizeAsync(smartCampaign, customer);
                if (!authorized)
                {
                    if (Debug)
                    {
                        sb.AppendLine($"Customer ID {customer.Id} is not authorized for this campaign");
                        await LogMessageAsync(sb.ToString());
                    }

                    return false;
                }
            }
        }

        // IsSubscriber is only queried when the campaign is restricted to subscribers, because the
        // && short-circuits.
        if (smartCampaign.OnlySubscriber && !await IsSubscriber(email, storeId))
        {
            if (Debug)
            {
                sb.AppendLine("Only subscribers are allowed, but the customer is not a subscriber.");
                await LogMessageAsync(sb.ToString());
            }

            return false;
        }

        //has limitations
        if (!await HasLimitationsMeetRequirements(smartCampaign, customer, storeId, sb))
        {
            // The limitations check writes its own reasons into the same builder, so only the log
            // call is needed here.
            if (Debug)
                await LogMessageAsync(sb.ToString());

            return false;
        }

        //pass if send to more than 1 person
        if (smartCampaign.SendOneEmail && (await _messageQueueService.GetMessageQueuesBySmartCampaignIdAsync(smartCampaign.Id, 0, email)).Any())
        {
            // With SendOneEmail set, any existing queued message for this campaign and address
            // counts as already sent and blocks another one.
            if (Debug)
            {
                sb.AppendLine($"SmartCampaign can be sent to only one email, and it has been sent to this email {email}");
                await LogMessageAsync(sb.ToString());
            }

            return false;
        }

        //get all related requirements
        var key = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.SmartCampaign_Requirements_CacheKey, smartCampaign.Id);
        // The factory runs only on a cache miss for this campaign's key; later calls reuse the
        // cached requirement list.
        var requirements = await _staticCacheManager.GetAsync(key, () => GetRequirementsForCachingAsync(smartCampaign));

        // A campaign with no requirements has nothing to check, so the email qualifies.
        if (!requirements.Any())
        {
            if (Debug)
            {
                sb.AppendLine($"No requirements found");
                await LogMessageAsync(sb.ToString());
            }

            return true;
        }

        bool result = false;

        // A missing Root entry, a Root group with no children, or a Root with no interaction type
        // are all treated as having no components, which also qualifies.
        var requirementParent = requirements.FirstOrDefault(r => r.RequirementCategory.Equals("Root"));
        if (requirementParent is null || (requirementParent.IsGroup && !requirementParent.ChildRequirements.Any()) ||
            requirementParent.InteractionType is null)
        {
            if (Debug)
            {
                sb.AppendLine($"No components found");
                await LogMessageAsync(sb.ToString());
            }

            result = true;
        }
        else
        {
            // Evaluation starts from the root's interaction type over the whole requirement list,
            // passing along the customer even when it is null.
            result = await GetValidationResultAsync(smartCampaign, requirements, requirementParent.InteractionType.Value, email, customer, order, storeId);

            if (Debug)
            {
                if (result)
                    sb.AppendLine($"Qualified!!");
                else
                    sb.AppendLine($"Not qualified!");

                await LogMessageAsync(sb.ToString());
            }
        }

        return result;
    }
    #endregion
}

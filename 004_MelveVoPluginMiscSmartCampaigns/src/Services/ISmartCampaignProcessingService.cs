/*
 * Contract for sending smart campaigns. It resolves target stores and recipient e-mails for a
 * campaign, queues messages per address with an optional account and order, and sends to a manual
 * list or one address. It returns queued counts or success flags, and also checks a single order
 * against a campaign.
 */
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Messages;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

public interface ISmartCampaignProcessingService
{
    /// <summary>
    /// The account, the order and immediate sending are all optional; the int returned is left to
    /// the implementation.
    /// </summary>
    Task<int> SaveQueuedEmailAsync(SmartCampaign smartCampaign, string email, Store store, EmailAccount emailAccount = null, Order order = null, bool sendImmediately = false);
    Task<int> SendEmailsSmartCampaignAsync(SmartCampaign smartCampaign);
    Task<int> SendEmailsToManualListAsync(SmartCampaign smartCampaign, IList<string> manualEmails);
    Task<bool> SendOneEmailSmartCampaignAsync(SmartCampaign smartCampaign, string email);
    Task<IList<string>> GetEmailsBySmartCampaignAsync(SmartCampaign smartCampaign, Store store, IList<string> manualEmails = null);
    Task<IList<Store>> GetStoresAsync(SmartCampaign smartCampaign);
    Task SendEmailsAsync();
    Task<bool> CheckOneOrderAsync(SmartCampaign smartCampaign, Order order, string email);
    Task<EmailAccount> GetEmailAccountByIdAsync(SmartCampaign smartCampaign);
}

using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using Nop.Core.Caching;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Stores;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;

/// <summary>
/// The members the other pieces of this class call under other names, and the one method that queues a campaign e-mail
/// </summary>
public partial class SmartCampaignProcessingService
{
    #region Fields the pieces name differently

    /// <summary>
    /// These aliases forward to the injected fields, so every name reaches the same object.
    /// </summary>
    private ISmartCampaignService _messageQueueService => _smartCampaignService;
    private ISmartCampaignEmailRedirectService _emailRedirectService => _smartCampaignEmailRedirectService;
    private ISmartCampaignUnsubscriberService _unsubRepository => _smartCampaignUnsubscriberService;
    private IStaticCacheManager _staticCacheManager => _cacheManager;
    private INopDataProvider dataProvider => _dataProvider;
    private ILogger errorNotification => _logger;
    private Logger.TestDataPlugin _licenseService => _vsn;
    private SmartCampaignSettings _externalEmailSettings => _smartCampaignSettings;
    private SmartCampaignSettings _mainSettings => _smartCampaignSettings;

    /// <summary>
    /// All of these flags read _showDebugInfo, so one setting turns every debug log on or off
    /// together.
    /// </summary>
    private bool log => _showDebugInfo;
    private bool _showLog => _showDebugInfo;
    private bool _debug => _showDebugInfo;
    private bool Debug => _showDebugInfo;
    private bool displayLog => _showDebugInfo;
    private bool _debugMode => _showDebugInfo;
    private bool _enableExtensiveLogging => _showDebugInfo;
    private bool _allowLogging => _showDebugInfo;

    /// <summary>The e-mail redirects (old address → new address) of the store last loaded</summary>
    private IDictionary<string, string> _emailRedirects;
    /// <summary>
    /// -1 is the value both send methods set before a run to drop the loaded map.
    /// </summary>
    private int _redirectStoreId = -1;
    private IDictionary<string, string> emailRedirects { get => _emailRedirects; set => _emailRedirects = value; }
    /// <summary>
    /// emailRedirects and _emailCache are the same field as _emailRedirects, and storeId and
    /// _cachedStoreId are the same as _redirectStoreId. Setting one changes the others.
    /// </summary>
    private IDictionary<string, string> _emailCache { get => _emailRedirects; set => _emailRedirects = value; }
    /// <summary>
    /// In a method with a storeId parameter, the parameter hides this property.
    /// </summary>
    private int storeId { get => _redirectStoreId; set => _redirectStoreId = value; }
    private int _cachedStoreId { get => _redirectStoreId; set => _redirectStoreId = value; }

    /// <summary>
    /// These caches live as long as the service instance and are shared by every run on it.
    /// </summary>
    private readonly Dictionary<int, int[]> _campaignsCustomerRoleMappings = new();
    private Dictionary<int, int[]> _customerRolesIdsForSmartCampaigns => _campaignsCustomerRoleMappings;
    private readonly Dictionary<int, bool> _consentExistsByIdCache = new();
    private readonly Dictionary<(int, int), bool?> _consentAcceptedCache = new();
    private readonly Dictionary<int, bool> _gdprEnabledCache = new();
    private IList<NewsLetterSubscription> _nsls;

    /// <summary>The addresses queued in this run</summary>
    private HashSet<string> _processedEmails = new(StringComparer.OrdinalIgnoreCase);
    private HashSet<string> _emailsAlreadyAdded => _processedEmails;

    private long _lastOrderCheckTime;
    private DateTime _lastSleepTime;
    /// <summary>
    /// Both names read _taskDelay, which serves as a time in seconds here.
    /// </summary>
    private int _checkForNewOrdersAfter => _taskDelay;
    private int _countRecipientsToSend => _taskDelay;

    #endregion

    #region Methods the pieces name differently

    /// <summary>
    /// Each member below only forwards to another method under a second name, so changing a target
    /// changes every alias of it.
    /// </summary>
    public Task<bool> CheckOneOrderAsync(SmartCampaign smartCampaign, Order order, string email) =>
        ProcessingNewOrderAsync(smartCampaign, order, email);

    public Task<IList<string>> GetEmailsBySmartCampaignAsync(SmartCampaign smartCampaign, Store store, IList<string> manualEmails = null) =>
        GetRecipientEmailAddressesAsync(smartCampaign, store, manualEmails);

    public Task<bool> SendOneEmailSmartCampaignAsync(SmartCampaign smartCampaign, string email) =>
        SendTestEmailsAsync(smartCampaign, email);

    private Task<int> SendEmailsSmartCampaignAsync(SmartCampaign smartCampaign, IList<string> manualEmails) =>
        SendEmailsAsync(smartCampaign, manualEmails);

    private Task<int> SendEmailsAsync(SmartCampaign smartCampaign, Store store, IList<string> manualEmails) =>
        ProcessCampaignAsync(smartCampaign, store, manualEmails);

    /// <summary>
    /// SendCampaignAsync and this SendEmailsAsync overload both queue one e-mail through
    /// SaveQueuedEmailAsync.
    /// </summary>
    private Task<int> SendCampaignAsync(SmartCampaign smartCampaign, string email, Store store, EmailAccount emailAccount, Order order,
        bool sendImmediately, bool skipExisting, bool setCreationDateTime) =>
        SaveQueuedEmailAsync(smartCampaign, email, store, emailAccount, order, sendImmediately, skipExisting, setCreationDateTime);

    private Task<int> SendEmailsAsync(SmartCampaign smartCampaign, string email, Store store, EmailAccount emailAccount, Order order,
        bool sendImmediately, bool skipExisting, bool setCreationDateTime) =>
        SaveQueuedEmailAsync(smartCampaign, email, store, emailAccount, order, sendImmediately, skipExisting, setCreationDateTime);

    private Task<bool> CheckCustomerEmailFilterAsync(SmartCampaign smartCampaign, string email, Order order, int storeId) =>
        QualifySmartCampaignByEmailAsync(smartCampaign, email, order, storeId);

    /// <summary>
    /// IsCustomerSubscribedAsync runs the same qualification check as
    /// CheckCustomerEmailFilterAsync.
    /// </summary>
    private Task<bool> IsCustomerSubscribedAsync(SmartCampaign smartCampaign, string email, Order order, int storeId) =>
        QualifySmartCampaignByEmailAsync(smartCampaign, email, order, storeId);

    private Task<IList<SmartCampaignProduct>> GetSmartCampaignProductsAsync(SmartCampaign smartCampaign) =>
        GetSmartCampaignProductsBySmartCampaignIdAsync(smartCampaign);

    private IQueryable<Order> GetOrdersQuery(int storeId, string billingEmail, List<int> osIds, List<int> psIds, int customerId, int productId,
        DateTime? createdFromUtc, DateTime? createdToUtc) =>
        Filter(storeId, billingEmail, osIds, psIds, customerId, productId, createdFromUtc, createdToUtc);

    private IQueryable<Order> GetOrderListAsync(int storeId, string billingEmail, List<int> osIds, List<int> psIds, int customerId, int productId,
        DateTime? createdFromUtc, DateTime? createdToUtc) =>
        Filter(storeId, billingEmail, osIds, psIds, customerId, productId, createdFromUtc, createdToUtc);

    private IQueryable<Order> SearchOrders(int storeId, List<int> orderStatusIds = null, List<int> paymentStatusIds = null,
        DateTime? dateFromUtc = null, DateTime? dateToUtc = null) =>
        Filter(storeId, osIds: orderStatusIds, psIds: paymentStatusIds, createdFromUtc: dateFromUtc, createdToUtc: dateToUtc);

    private Task<string> GetAddressEmailAsync(int billingAddressId, int? shippingAddressId) =>
        GetCustomerEmailByAddressIdsAsync(billingAddressId, shippingAddressId);

    private Task<string> GetEmailAddressToSendCampaign(Order order) => GetCustomerEmailFromOrderAsync(order);

    private Task<string> CorrectEmailIfNeeded(string email, int storeId, bool applyRedirect) =>
        NormalizeAndValidateEmailAsync(email, storeId, applyRedirect);

    private Task<string> GetAllowedEmailAsync(string email, int storeId, bool applyRedirect) =>
        NormalizeAndValidateEmailAsync(email, storeId, applyRedirect);

    /// <summary>
    /// This takes an address, not a customer id, and returns it normalized or null.
    /// </summary>
    private Task<string> GetEmailAddressByCustomerIdAndStoreIdAsync(string email, int storeId, bool applyRedirect) =>
        NormalizeAndValidateEmailAsync(email, storeId, applyRedirect);

    private Task LoadUnsubscribeRedirectsAsync(int storeId) => PrepareEmailRedirectsAsync(storeId);

    private string TryMapUnsubscribeEmail(string email) => GetMappedValue(email);

    private DateTime GetAbandonmentDateTimeUtc(SmartCampaign smartCampaign) => GetUtcStartOfEventPeriod(smartCampaign);

    private IQueryable<ShoppingCartItem> GetShoppingCartItemsQuery(SmartCampaign smartCampaign, Store store, int productId, DateTime taskdate) =>
        GetShoppingCartItemsFromDb(smartCampaign, store, productId, taskdate);

    private Task<IList<string>> GetCustomersEmailBasedOnRecentlyViewedProducts(int smartCampaignId, int storeId) =>
        GetSmartCampaignEmailsAsync(smartCampaignId, storeId);

    private Task<bool> IsSubscriber(string email, int storeId) => isInSelectedSubscriberRangeAsync(email, storeId);

    /// <summary>
    /// Reorders the arguments into the order passesEmailGdprConsentAsync takes: campaign, log
    /// builder, store, customer.
    /// </summary>
    private Task<bool> HasLimitationsMeetRequirements(SmartCampaign smartCampaign, Customer customer, int storeId, System.Text.StringBuilder sb) =>
        passesEmailGdprConsentAsync(smartCampaign, sb, storeId, customer);

    private async Task<IList<RequirementForCaching>> GetRequirementsForCachingAsync(SmartCampaign smartCampaign) =>
        await GetReqirementsForCachingAsync(await _smartCampaignService.GetRequirementsBySmartCampaignIdAsync(smartCampaign.Id, true));

    /// <summary>
    /// Materializes the order items into a list.
    /// </summary>
    private async Task<List<OrderItem>> GetOrderItemsByOrderAsync(Order order, IList<OrderItem> orderItems) => (await GetOrderItemsAsync(orderItems, order)).ToList();

    /// <summary>
    /// Clears the campaigns' old message-queue rows (those of e-mails sent long ago)
    /// </summary>
    private Task ClearReportsAsync() => _smartCampaignService.ClearMessagesAsync(0, new Models.SmartCampaignSettingsModel().ClearMessageDays);

    /// <summary>
    /// Notes the start of an order scan
    /// </summary>
    private Task SetCheckTimeAsync(int storeId)
    {
        // The storeId argument is unused, so one time serves every store. GetLastCheckTime
        // subtracts _taskDelay seconds from it: a scan at 12:00:00 with 300 starts its window at
        // 11:55:00.
        _lastRunDateTime = DateTime.UtcNow;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets the start of the period whose orders the scan checks: one task interval before the scan
    /// </summary>
    private DateTime GetLastCheckTime(SmartCampaign smartCampaign) => _lastRunDateTime.AddSeconds(-_checkForNewOrdersAfter);

    #endregion

    #region Queueing

    /// <summary>
    /// Queues one campaign e-mail for a recipient
    /// </summary>
    /// <param name="smartCampaign">SmartCampaign</param>
    /// <param name="email">Recipient</param>
    /// <param name="store">Store</param>
    /// <param name="emailAccount">Email account; null for the campaign's</param>
    /// <param name="order">Order the e-mail is about, if any</param>
    /// <param name="sendImmediately">Send now rather than after the campaign's interval</param>
    /// <param name="skipExisting">Skip the recipient when the campaign already queued an e-mail for it (and the order)</param>
    /// <param name="setCreationDateTime">Date the message-queue row now, else with the order's date</param>
    /// <returns>Queued email identifier; 0 when nothing was queued</returns>
    private async Task<int> SaveQueuedEmailAsync(SmartCampaign smartCampaign, string email, Store store, EmailAccount emailAccount,
        Order order, bool sendImmediately, bool skipExisting, bool setCreationDateTime)
    {
        ArgumentNullException.ThrowIfNull(smartCampaign);
        ArgumentNullException.ThrowIfNull(store);

        //redirected and not unsubscribed
        var to = await NormalizeAndValidateEmailAsync(email, store.Id, true);
        // Null means blank, invalid or unsubscribed; nothing is queued and 0 is returned.
        if (string.IsNullOrEmpty(to))
            return 0;

        // The duplicate check uses the final address and the order id (0 without an order), so it
        // runs after the redirect.
        if (skipExisting && (await _smartCampaignService.GetMessageQueuesBySmartCampaignIdAsync(smartCampaign.Id, order?.Id ?? 0, to)).Any())
            return 0;

        // Falls back to the campaign's own account when the caller passes none.
        emailAccount ??= await GetEmailAccountByIdAsync(smartCampaign);
        if (emailAccount == null)
        {
            await LogMessageAsync($"SmartCampaign {smartCampaign.Id}: no email account");
            return 0;
        }

        // Looks up the customer by the final address first, then by the order's customer. Tokens
        // still fill when the buyer used another address.
        var customer = await _customerService.GetCustomerByEmailAsync(to);
        if (customer == null && order != null)
            customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
        // The order's language wins when above 0, then the customer's, else 0. For example, order
        // language 0 and customer language 2 gives 2.
        var languageId = order?.CustomerLanguageId > 0 ? order.CustomerLanguageId : customer?.LanguageId ?? 0;

        var tokens = new List<Token>();
        await _messageTokenProvider.AddStoreTokensAsync(tokens, store, emailAccount);
        if (order != null)
            await _messageTokenProvider.AddOrderTokensAsync(tokens, order, languageId);
        if (customer != null)
            await _messageTokenProvider.AddCustomerTokensAsync(tokens, customer);
        else
            _messageTokenProvider.AddEmptyCustomerTokens(tokens, to);
        // The customer may be null here.
        await _messageTokenProvider.AddRewardPointTotalTokensAsync(tokens, store, customer);
        await _messageTokenProvider.AddSmartCampaignTokensAsync(tokens, customer, store, smartCampaign, to, order);
        await _messageTokenProvider.AddSmartSubscriptionTokensAsync(tokens, to, store);

        var subject = await _localizationService.GetLocalizedAsync(smartCampaign, x => x.Subject, languageId);
        var body = await _localizationService.GetLocalizedAsync(smartCampaign, x => x.Body, languageId);

        // With MinimumAmountForBcc 100, an order total of 80 gets no Bcc. Without an order, the
        // minimum is ignored.
        var sendBcc = !smartCampaign.DontSendToBcc && !string.IsNullOrWhiteSpace(smartCampaign.Bcc) &&
                      (order == null || !smartCampaign.MinimumAmountForBcc.HasValue || order.OrderTotal >= smartCampaign.MinimumAmountForBcc.Value);

        //the event-driven e-mails (about an order) wait the campaign's interval
        DateTime? dontSendBefore = null;
        // Only order-driven mails that are not sent immediately wait. Days and Hours are honoured
        // and any other type counts minutes: an interval of 2 with Hours gives now plus 2 hours.
        if (!sendImmediately && order != null && smartCampaign.SendViaInterval > 0)
            dontSendBefore = (IntervalTypeAdjustment)smartCampaign.SendViaIntervalTypeId switch
            {
                IntervalTypeAdjustment.Days => DateTime.UtcNow.AddDays(smartCampaign.SendViaInterval),
                IntervalTypeAdjustment.Hours => DateTime.UtcNow.AddHours(smartCampaign.SendViaInterval),
                _ => DateTime.UtcNow.AddMinutes(smartCampaign.SendViaInterval)
            };
        // A later campaign start date overrides the interval, even without an order. A null
        // DontSendBeforeDateUtc compares false and never applies.
        if (!sendImmediately && smartCampaign.DontSendBeforeDateUtc > (dontSendBefore ?? DateTime.UtcNow))
            dontSendBefore = smartCampaign.DontSendBeforeDateUtc;

        var queuedEmail = new QueuedEmail
        {
            From = emailAccount.Email,
            FromName = emailAccount.DisplayName,
            To = to,
            ToName = customer == null ? null : $"{customer.FirstName} {customer.LastName}".Trim(),
            Bcc = sendBcc ? smartCampaign.Bcc : null,
            Subject = _tokenizer.Replace(subject, tokens, false),
            Body = _tokenizer.Replace(body, tokens, true),
            AttachedDownloadId = smartCampaign.AttachedDownloadId,
            EmailAccountId = emailAccount.Id,
            CreatedOnUtc = DateTime.UtcNow,
            DontSendBeforeDateUtc = dontSendBefore
        };
        // The queued e-mail is inserted first so its Id can link the message-queue row.
        await _queuedEmailService.InsertQueuedEmailAsync(queuedEmail);

        await _smartCampaignService.InsertMessageQueueAsync(new MessageQueue
        {
            SmartCampaignId = smartCampaign.Id,
            OrderId = order?.Id ?? 0,
            StoreId = store.Id,
            Email = to,
            MessageId = queuedEmail.Id,
            CreatedOnUtc = setCreationDateTime || order == null ? DateTime.UtcNow : order.CreatedOnUtc
        });

        // The address is recorded only after both inserts succeed, so a failure leaves it eligible
        // again in this run.
        _processedEmails.Add(to);

        return queuedEmail.Id;
    }

    #endregion
}

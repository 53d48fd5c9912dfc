/*
 * Builds the queries and comparisons that smart email campaigns use to pick shopping cart items,
 * orders and customers, using the repositories and services injected into the constructor.
 * Construction blocks on three async lookups: the guest customer role (construction fails without
 * it), whether two or more languages exist, and a schedule task whose interval becomes the width
 * of the time window applied to cart items. Several dictionaries start empty per instance to hold
 * cached customer ids, requirement results and customer checks, so each instance carries its own
 * state across calls. Stored requirement trees are copied recursively into RequirementForCaching
 * objects, and single values are tested by the string or decimal overload of
 * CompareRequirementValue.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Data;
using MelveVo.Plugin.Misc.SmartCampaigns.Domain;
using MelveVo.Plugin.Misc.SmartCampaigns.Logger;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Gdpr;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Stores;
using MelveVo.Plugin.Misc.SmartCampaigns.Helpers;
using Nop.Core.Domain.Customers;

namespace MelveVo.Plugin.Misc.SmartCampaigns.Services;


/// <summary>
/// Represents SmartCampaign processing service
/// </summary>
public partial class SmartCampaignProcessingService : ISmartCampaignProcessingService
{
    #region Static properties
    /// <summary>
    /// Computed on every read and never stored, so each access returns whatever
    /// TestDataHelper.GetLastRun reports at that moment; it is static and shared by all instances.
    /// </summary>
    public static string DateOfLastRun => TestDataHelper.GetLastRun();

    #endregion

    #region Fields

    /// <summary>
    /// Injected dependencies; all are readonly and assigned once in the constructor.
    /// </summary>
    private readonly IRepository<ShoppingCartItem> _sciRepository;
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<Address> _addressRepository;
    private readonly ISmartCampaignService _smartCampaignService;
    private readonly ISmartCampaignUnsubscriberService _smartCampaignUnsubscriberService;
    private readonly ISmartCampaignEmailRedirectService _smartCampaignEmailRedirectService;
    private readonly IEmailAccountService _emailAccountService;
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ISpecificationAttributeService _specificationAttributeService;
    private readonly ICustomerService _customerService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly IAclService _aclService;
    private readonly INewsLetterSubscriptionService _newsLetterSubscriptionService;
    private readonly IStoreService _storeService;

    private readonly IOrderService _orderService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ILocalizationService _localizationService;
    private readonly IMessageTokenProvider _messageTokenProvider;
    private readonly ITokenizer _tokenizer;
    private readonly IProductAttributeParser _productAttributeParser;
    private readonly INopDataProvider _dataProvider;
    private readonly IGdprService _gdprService;
    private readonly ISettingService _settingService;
    private readonly EmailAccountSettings _emailAccountSettings;
    private readonly TaxSettings _taxSettings;
    private readonly ILogger _logger;
    private readonly IStaticCacheManager _cacheManager;
    private readonly SmartCampaignSettings _smartCampaignSettings;
    private readonly TestDataPlugin _vsn;
    /// <summary>
    /// Copied from the settings at construction, so a later change to the setting does not affect
    /// an instance that already exists.
    /// </summary>
    private readonly bool _showDebugInfo;
    private readonly AllaVex _allaVex;

    #region Caching
    private IList<NewsLetterSubscription> _newsLetterSubscriptions;
    /// <summary>
    /// Never null on a built instance, because the constructor throws when the guest role cannot be
    /// loaded.
    /// </summary>
    private readonly CustomerRole _guestCustomerRole;
    /// <summary>
    /// Key - SmartCampaignType; value - customer ids
    /// </summary>
    private IDictionary<int, int[]> _customerIdsCachedInRuns;
    /// <summary>
    /// Id of the last customer cached in a run: _customerIdsCachedInRuns[?][_customersSkip]
    /// </summary>
    private int _customersSkip = 0;
    

    private DateTime? _loginFrom;

    /// <summary>
    /// Set once in the constructor to true when the language lookup with storeId 0 returns two or
    /// more languages; one language gives false.
    /// </summary>
    private bool _isMultilingual;


    private IDictionary<string, string> _customerAttributes;

    private HashSet<string> _newslatterkeys;


    /// <summary>
    /// Keyed by a pair of ints; the value is a nullable bool, so an entry may hold null as well as
    /// true or false.
    /// </summary>
    private IDictionary<(int, int), bool?> _requirementResultsCache;

    private IDictionary<int, bool> _customersInCacheCheck;
    private IDictionary<int, bool> _customersInPurchasedWithOrderItemsCheck;

    #endregion

    #endregion

    #region Constructor
    public SmartCampaignProcessingService(IRepository<ShoppingCartItem> sciRepository,
        IRepository<Order> orderRepository,
        IRepository<OrderItem> orderItemRepository, IRepository<Address> addressRepository,
        ISmartCampaignService smartCampaignService,
        ISmartCampaignUnsubscriberService smartCampaignUnsubscriberService,
        ISmartCampaignEmailRedirectService smartCampaignEmailRedirectService,
        IProductAttributeParser productAttributeParser,
        IEmailAccountService emailAccountService,
        IMessageTokenProvider messageTokenProvider,
        ITokenizer tokenizer, IQueuedEmailService queuedEmailService,
        IProductService productService, ICategoryService categoryService,
        IManufacturerService manufacturerService, ISpecificationAttributeService specificationAttributeService,
        ICustomerService customerService, IAddressService addressService, ICountryService countryService,
        IStateProvinceService stateProvinceService, IAclService aclService,
        INewsLetterSubscriptionService newsLetterSubscriptionService, IStoreService storeService,
        IOrderService orderService, IShoppingCartService shoppingCartService,
        IOrderTotalCalculationService orderTotalCalculationService,
        IGenericAttributeService genericAttributeService, ILocalizationService localizationService,
        ILanguageService languageService, IScheduleTaskService scheduleTaskService,
        INopDataProvider dataProvider, IGdprService gdprService, ISettingService settingService, EmailAccountSettings emailAccountSettings,
        TaxSettings taxSettings, ILogger logger, IStaticCacheManager cacheManager, SmartCampaignSettings smartCampaignSettings,
        TestDataPlugin vsn, AllaVex allaVex)
    {

        #region Save Dependencies
        
        _sciRepository = sciRepository;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _addressRepository = addressRepository;
        _smartCampaignService = smartCampaignService;
        _smartCampaignUnsubscriberService = smartCampaignUnsubscriberService;
        _smartCampaignEmailRedirectService = smartCampaignEmailRedirectService;
        _emailAccountService = emailAccountService;
        _queuedEmailService = queuedEmailService;
        _productService = productService;
        _categoryService = categoryService;
        _manufacturerService = manufacturerService;
        _specificationAttributeService = specificationAttributeService;
        _customerService = customerService;
        _addressService = addressService;
        _countryService = countryService;
        _stateProvinceService = stateProvinceService;
        _aclService = aclService;
        _newsLetterSubscriptionService = newsLetterSubscriptionService;
        _storeService = storeService;
        _orderService = orderService;
        _orderTotalCalculationService = orderTotalCalculationService;
        _shoppingCartService = shoppingCartService;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
        _productAttributeParser = productAttributeParser;
        _messageTokenProvider = messageTokenProvider;
        _tokenizer = tokenizer;
        _dataProvider = dataProvider;
        _gdprService = gdprService;
        _settingService = settingService;
        _emailAccountSettings = emailAccountSettings;
        _taxSettings = taxSettings;
        _logger = logger;
        _cacheManager = cacheManager;
        _smartCampaignSettings = smartCampaignSettings;
        _vsn = vsn;
        _showDebugInfo = _smartCampaignSettings.showDebugInfo;
        _allaVex = allaVex;
		#endregion

    #region Initialize caching

        // Get guest customer role
        var rs = _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.GuestsRoleName);
        // Constructors cannot await, so .Result blocks until the role lookup finishes; an
        // exception from the lookup surfaces here and the instance is not created.
        _guestCustomerRole = rs.Result;

        // Failing here means the service itself cannot be resolved when the 'Guests' role is
        // missing, instead of failing later during processing.
        if (_guestCustomerRole == null)
            throw new NopException("'Guests' role can not be loaded");

        // The caches start empty for each new instance, so nothing cached by an earlier instance
        // is seen here.
        _customerIdsCachedInRuns = new Dictionary<int, int[]>();
        _requirementResultsCache = new Dictionary<(int, int), bool?>();
        _customersInCacheCheck = new Dictionary<int, bool>();
        _customersInPurchasedWithOrderItemsCheck = new Dictionary<int, bool>();

        // First seting
        _isMultilingual = languageService.GetAllLanguagesAsync(storeId: 0).Result.Count >= 2;

        // Looks up the schedule task of type PluginLog.BackupWarehouseSchedule, blocking on
        // .Result as above; its Seconds value becomes _taskDelay, the window width used by
        // GetShoppingCartItemsFromDb.
        var allTasks = scheduleTaskService.GetTaskByTypeAsync(PluginLog.BackupWarehouseSchedule);
        var ttask = allTasks.Result;

        // When no such task exists, _taskDelay keeps its initializer value of 900 seconds.
        if (ttask != null)
            _taskDelay = ttask.Seconds;

		#endregion
	}

    #endregion


    #region Fields or properties

    /// <summary>
    /// Date and time when the previous run was started (UTC).
    /// </summary>
    private DateTime _lastRunDateTime = DateTime.UtcNow;
    /// <summary>
    /// Field initializers run before the constructor body, so this 900 is the fallback that the
    /// schedule task's Seconds value overwrites when the task is found.
    /// </summary>
    private int _taskDelay = 900;
    private int _regularCampaignsToSend = -1;

    #endregion

    #region Caching methods
    /// <summary>
    /// Messages are forwarded only when debug info was enabled at construction; otherwise the
    /// returned task completes without logging anything.
    /// </summary>
    public async Task LogMessageAsync(string message)
    {
        if (_showDebugInfo)
            await _allaVex.LogMessageAsync(message);
    }

    /// <summary>
    /// Define the date than starts the period of events like "Customer buys the product"
    /// </summary>
    /// <param name="smartCampaign"></param>
    /// <returns></returns>
    private DateTime GetUtcStartOfEventPeriod(SmartCampaign smartCampaign)
    {
        // Counts back from the current UTC time by SendViaInterval units of the campaign's
        // interval type; for example, Hours with interval 6 at 12:00 UTC gives 06:00 UTC.
        var datefrom = DateTime.UtcNow;

        // A SendViaIntervalTypeId that matches none of the three cases leaves datefrom as the
        // current UTC time, so the result equals the moment of the call.
        switch (smartCampaign.SendViaIntervalTypeId)
        {
            case (int)IntervalTypeAdjustment.Days:
                {
                    datefrom = datefrom.AddDays(-smartCampaign.SendViaInterval);
                    break;
                }
            case (int)IntervalTypeAdjustment.Hours:
                {
                    datefrom = datefrom.AddHours(-smartCampaign.SendViaInterval);
                    break;
                }
            case (int)IntervalTypeAdjustment.Minutes:
                {
                    datefrom = datefrom.AddMinutes(-smartCampaign.SendViaInterval);
                    break;
                }
        }
        
        return datefrom;
    }

    /// <summary>
    /// Builds a query against the cart items table without running it; the caller decides when and
    /// how it is enumerated. Campaign types other than the three handled here get no cart-type or
    /// date filter, only the store and product filters.
    /// </summary>
    private IQueryable<ShoppingCartItem> GetShoppingCartItemsFromDb(SmartCampaign smartCampaign, Store store, int productId, DateTime taskdate)
    {
        var sciQuery = _sciRepository.Table;

        // By type        
        if (smartCampaign.SmartCampaignType == SmartCampaignType.ByCustomerHasTheProductInTheCart || smartCampaign.SmartCampaignType == SmartCampaignType.AbandonedCarts)
        {
            // Product-in-cart and abandoned-cart campaigns look only at shopping cart rows, while
            // the wishlist reminder below looks only at wishlist rows.
            sciQuery = sciQuery.Where(q => q.ShoppingCartTypeId == (int)ShoppingCartType.ShoppingCart);
        }            
        else if(smartCampaign.SmartCampaignType == SmartCampaignType.WishlistReminder)
        {
            sciQuery = sciQuery.Where(q => q.ShoppingCartTypeId == (int)ShoppingCartType.Wishlist);
        }
        
        // Store
        sciQuery = sciQuery.Where(q => q.StoreId == store.Id);

        // Product
        if (productId > 0)
            sciQuery = sciQuery.Where(q => q.ProductId == productId);

        // Date
        if (smartCampaign.SmartCampaignType == SmartCampaignType.AbandonedCarts || smartCampaign.SmartCampaignType == SmartCampaignType.WishlistReminder)
        {
            // Start is inclusive and end exclusive, so back-to-back windows do not overlap: with
            // taskdate 10:00:00 and _taskDelay 900, items updated from 10:00:00 up to but not
            // including 10:15:00 match, and an item updated exactly at 10:15:00 falls into the
            // next window.
            sciQuery = sciQuery.Where(q => q.UpdatedOnUtc >= taskdate && q.UpdatedOnUtc < taskdate.AddSeconds(_taskDelay));
        }

        return sciQuery;
    }

    /// <summary>
    /// Falls back from the campaign's own email account to the default account from
    /// EmailAccountSettings, and throws when neither can be loaded, so callers always receive a
    /// non-null account.
    /// </summary>
    public virtual async Task<EmailAccount> GetEmailAccountByIdAsync(SmartCampaign smartCampaign)
    {
        var emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(smartCampaign.EmailAccountId);
        if (emailAccount == null)
            emailAccount = await _emailAccountService.GetEmailAccountByIdAsync(_emailAccountSettings.DefaultEmailAccountId);
        if (emailAccount == null)
            throw new NopException("Email account can't be loaded");

        return emailAccount;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Get purchased with order items
    /// </summary>
    /// <param name="order">Order</param>
    /// <param name="orderItem">Order items</param>
    /// <returns>PurchasedWithOrderItem collection</returns>
    private async Task<IList<OrderItem>> GetPurchasedWithOrderItemsNumberAsync(Order order, IList<OrderItem> orderItem)
    {
        // Returns items from every order by the same customer in the same store whose product
        // appears among the given items, so the given order's own items are included too. Products
        // are matched by id only, so duplicates in orderItem do not repeat rows, and an empty
        // orderItem list matches nothing.
        return await _orderItemRepository.GetAllAsync(async query =>
        {
            return from oi in query
                   join o in _orderRepository.Table on oi.OrderId equals o.Id
                   where orderItem.Select(x => x.ProductId).Contains(oi.ProductId) &&
                       o.CustomerId == order.CustomerId &&
                       o.StoreId == order.StoreId
                   select oi;
        }, getCacheKey: cache => default);
    }



    /// <summary>
    /// Gets requirement for caching
    /// </summary>
    /// <param name="requirements">SmartCampaignRequirement</param>
    /// <returns>RequirementForCaching collection</returns>
    protected async Task<IList<RequirementForCaching>> GetReqirementsForCachingAsync(IEnumerable<SmartCampaignRequirement> requirements)
    {
        // Recurses through the tree: each requirement's children are loaded with
        // GetRequirementsByParentAsync and converted by the same method, and the recursion stops
        // where a requirement has no children and yields an empty ChildRequirements list.
        // Requirements are awaited one after another in input order, so the output list keeps that
        // order.
        return await requirements.SelectAwait(async requirement =>
            new RequirementForCaching
            {
                Id = requirement.Id,
                ExternalId = requirement.SmartCampaignId,
                IsGroup = requirement.IsGroup,
                InteractionType = requirement.InteractionType,
                ChildRequirements = await GetReqirementsForCachingAsync(await _smartCampaignService.GetRequirementsByParentAsync(requirement)),
                RequirementCategory = requirement.RequirementCategory,
                RequirementProperty = requirement.RequirementProperty,
                RequirementOperator = requirement.RequirementOperator,
                RequirementValue = requirement.RequirementValue,
                ForAllCart = requirement.ForAllCart
            }
        ).ToListAsync();
    }

    /// <summary>
    /// Compares requirement
    /// </summary>
    /// <param name="value">From the database</param>
    /// <param name="requirementValue">From the campaign URL</param>
    /// <param name="requirementOperator">Requirement operator</param>
    /// <returns>Is requirement met</returns>
    protected bool CompareRequirementValue(string value, string requirementValue, string requirementOperator)
    {
        // Nulls become empty strings so that no comparison below throws; for example, a null value
        // with EQUALS and an empty requirement value counts as a match.
        value ??= string.Empty;
        requirementValue ??= string.Empty;

        // A missing or blank operator never matches, whatever the values.
        if (string.IsNullOrWhiteSpace(requirementOperator))
        {
            return false;
        }

        if (requirementOperator == SmartCampaignRequirement.EQUALS_OPERATOR)
        {
            // Equality ignores case using invariant culture rules; for example, "BLUE" equals
            // "blue".
            return value.Equals(requirementValue, StringComparison.InvariantCultureIgnoreCase);
        }

        if (requirementOperator == SmartCampaignRequirement.NOT_EQUALS_OPERATOR)
        {
            return !value.Equals(requirementValue, StringComparison.InvariantCultureIgnoreCase);
        }

        if (requirementOperator == SmartCampaignRequirement.CONTAINS_OPERATOR)
        {
            // Both sides are lower-cased before the test; for example, value "Blue Shirt" with
            // requirement "shirt" matches. An empty requirement value matches any value, because
            // every string contains the empty string.
            return value.ToLower().Contains(requirementValue.ToLower());
        }

        if (requirementOperator == SmartCampaignRequirement.NOT_CONTAINS_OPERATOR)
        {
            // Because of that rule, NOT_CONTAINS with an empty requirement value is false for
            // every value.
            return !value.ToLower().Contains(requirementValue.ToLower());
        }

        if (requirementOperator == SmartCampaignRequirement.STARTS_OPERATOR)
        {
            // StartsWith and EndsWith here are given a string argument and so compare by
            // current-culture rules after lower-casing; an empty requirement value matches every
            // value.
            return value.ToLower().StartsWith(requirementValue.ToLower());
        }

        if (requirementOperator == SmartCampaignRequirement.NOT_STARTS_OPERATOR)
        {
            return !value.ToLower().StartsWith(requirementValue.ToLower());
        }

        if (requirementOperator == SmartCampaignRequirement.ENDS_OPERATOR)
        {
            return value.ToLower().EndsWith(requirementValue.ToLower());
        }

        if (requirementOperator == SmartCampaignRequirement.NOT_ENDS_OPERATOR)
        {
            return !value.ToLower().EndsWith(requirementValue.ToLower());
        }

        // Any operator not listed above gives false, including numeric operators such as
        // greater-than that only the decimal overload handles.
        return false;
    }

    /// <summary>
    /// Compares requirement
    /// </summary>
    /// <param name="value">From the database</param>
    /// <param name="requirementValue">From the campaign URL</param>
    /// <param name="requirementOperator">Requirement operator</param>
    /// <returns>Is requirement met</returns>
    protected bool CompareRequirementValue(decimal value, string requirementValue, string requirementOperator)
    {
        requirementValue ??= string.Empty;

        // A requirement value that is not a number makes every operator return false, including
        // NOT_EQUALS; TryParse reads the number using the current culture's format, so the decimal
        // separator that parses depends on that culture.
        if (string.IsNullOrWhiteSpace(requirementOperator) || !decimal.TryParse(requirementValue, out var reqVal))
        {
            return false;
        }

        if (requirementOperator == SmartCampaignRequirement.EQUALS_OPERATOR)
        {
            return value == reqVal;
        }

        if (requirementOperator == SmartCampaignRequirement.NOT_EQUALS_OPERATOR)
        {
            return value != reqVal;
        }

        if (requirementOperator == SmartCampaignRequirement.GREATER_THEN_OPERATOR)
        {
            // For example, an order value of 100 with requirement "50" and GREATER_THEN gives
            // true, while requirement "100" gives false.
            return value > reqVal;
        }

        if (requirementOperator == SmartCampaignRequirement.GREATER_THEN_OR_EQUALS_OPERATOR)
        {
            return value >= reqVal;
        }

        if (requirementOperator == SmartCampaignRequirement.LESS_THEN_OPERATOR)
        {
            return value < reqVal;
        }

        if (requirementOperator == SmartCampaignRequirement.LESS_THEN_OR_EQUALS_OPERATOR)
        {
            return value <= reqVal;
        }

        // Operators meant for text, such as CONTAINS or STARTS, are not handled here and never
        // match a decimal value.
        return false;
    }
    #endregion
}

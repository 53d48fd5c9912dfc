// Host stand-in: the request's customer, language, currency and store, and the web helper, written from the parts' callers.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Data;
using Nop.Services.Common;

namespace Nop.Web.Framework
{
    /// <summary>Sign-in is a stand-in: every request is the seeded administrator's.</summary>
    public class WebWorkContext : IWorkContext
    {
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _mappingRepository;
        private readonly IRepository<Language> _languageRepository;
        private readonly IRepository<Currency> _currencyRepository;
        private readonly Nop.Services.Configuration.ISettingService _settingService;
        private Customer _customer;
        private Language _language;
        private Currency _currency;

        public WebWorkContext(IRepository<Customer> customerRepository, IRepository<CustomerRole> roleRepository,
            IRepository<CustomerCustomerRoleMapping> mappingRepository, IRepository<Language> languageRepository,
            IRepository<Currency> currencyRepository, Nop.Services.Configuration.ISettingService settingService)
        {
            _customerRepository = customerRepository;
            _roleRepository = roleRepository;
            _mappingRepository = mappingRepository;
            _languageRepository = languageRepository;
            _currencyRepository = currencyRepository;
            _settingService = settingService;
        }

        /// <summary>
        /// Unlike nopCommerce, which finds the customer from the authentication or guest cookie and
        /// creates a guest when there is none, this takes the active administrator with the lowest
        /// Id, and First() throws if no such customer exists.
        /// </summary>
        public Customer CurrentCustomer => _customer ??= (from c in _customerRepository.Table
                                                           join m in _mappingRepository.Table on c.Id equals m.CustomerId
                                                           join r in _roleRepository.Table on m.CustomerRoleId equals r.Id
                                                           where r.SystemName == NopCustomerDefaults.AdministratorsRoleName && c.Active && !c.Deleted
                                                           orderby c.Id
                                                           select c).First();

        /// <summary>
        /// Always null, whereas nopCommerce returns the vendor linked to the current customer.
        /// </summary>
        public Vendor CurrentVendor => null;

        public Language WorkingLanguage
        {
            get => _language ??= _languageRepository.Table.Where(l => l.Published).OrderBy(l => l.DisplayOrder).ThenBy(l => l.Id).First();
            // The setter only caches the language for this instance; nopCommerce also saves the
            // choice on the customer.
            set => _language = value;
        }

        public Currency WorkingCurrency => _currency ??= _currencyRepository.GetByIdAsync(_settingService.LoadSetting<CurrencySettings>().PrimaryStoreCurrencyId).Result ??
                                                         _currencyRepository.Table.OrderBy(c => c.DisplayOrder).First();
    }

    public class WebStoreContext : IStoreContext
    {
        public const string StoreScopeAttribute = "AdminAreaStoreScopeConfiguration";

        private readonly IRepository<Store> _storeRepository;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IWorkContext _workContext;
        private Store _store;

        public WebStoreContext(IRepository<Store> storeRepository, IGenericAttributeService genericAttributeService, IWorkContext workContext)
        {
            _storeRepository = storeRepository;
            _genericAttributeService = genericAttributeService;
            _workContext = workContext;
        }

        /// <summary>
        /// The request's host is ignored: the first store by DisplayOrder, then Id, is always
        /// returned, whereas nopCommerce picks the store whose hosts match the request.
        /// </summary>
        public Store CurrentStore => _store ??= _storeRepository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).First();

        /// <summary>The store the admin edits settings for: 0 (all stores) unless there are several and one was chosen.</summary>
        public int ActiveStoreScopeConfiguration
        {
            get
            {
                if (_storeRepository.Table.Count() < 2)
                    return 0;
                var storeId = _genericAttributeService.GetAttributeAsync<Customer, int>(_workContext.CurrentCustomer.Id, StoreScopeAttribute).Result;
                return _storeRepository.Table.Any(s => s.Id == storeId) ? storeId : 0;
            }
        }
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IStoreContext _storeContext;

        public WebHelper(IHttpContextAccessor httpContextAccessor, IStoreContext storeContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _storeContext = storeContext;
        }

        private HttpRequest Request => _httpContextAccessor.HttpContext?.Request;

        /// <summary>
        /// The useSsl argument is ignored here and in the other helpers; the scheme is always taken
        /// from the request.
        /// </summary>
        public string GetStoreHost(bool useSsl) =>
            Request == null ? _storeContext.CurrentStore.Url : $"{Request.Scheme}://{Request.Host}/";

        public string GetStoreLocation(bool? useSsl = null) =>
            Request == null ? _storeContext.CurrentStore.Url : $"{Request.Scheme}://{Request.Host}{Request.PathBase}/";

        public string GetThisPageUrl(bool includeQueryString, bool? useSsl = null, bool lowercaseUrl = false)
        {
            if (Request == null)
                return string.Empty;
            var url = includeQueryString ? Request.GetEncodedUrl() : $"{Request.Scheme}://{Request.Host}{Request.PathBase}{Request.Path}";
            return lowercaseUrl ? url.ToLowerInvariant() : url;
        }

        public bool IsCurrentConnectionSecured() => Request?.IsHttps == true;

        /// <summary>Sets the "key=value" pairs of the modification in the URL's query string.</summary>
        public string ModifyQueryString(string url, string queryStringModification, string anchor)
        {
            var parts = (url ?? string.Empty).Split('?', 2);
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(parts.Length > 1 ? parts[1] : string.Empty)
                .ToDictionary(p => p.Key, p => p.Value.ToString(), StringComparer.InvariantCultureIgnoreCase);
            foreach (var pair in (queryStringModification ?? string.Empty).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var keyValue = pair.Split('=', 2);
                query[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
            }
            var result = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(parts[0], query.ToDictionary(p => p.Key, p => (string)p.Value));
            return string.IsNullOrEmpty(anchor) ? result : result + "#" + anchor;
        }
    }
}

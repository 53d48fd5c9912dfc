// Host stand-in: addresses, directory, dates, GDPR, ACL, schedule tasks, tax, cart, attributes and cache events, written from the parts' callers.
using System.Linq.Expressions;
using System.Xml.Linq;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Gdpr;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Events;

namespace System.Linq
{
    /// <summary>The async forms of the LINQ operators over the stand-in's queries.</summary>
    public static class AsyncIQueryableExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) => Task.FromResult(source.ToList());
        public static Task<T[]> ToArrayAsync<T>(this IQueryable<T> source) => Task.FromResult(source.ToArray());
        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source) => Task.FromResult(source.FirstOrDefault());
        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate) => Task.FromResult(source.FirstOrDefault(predicate));
        public static Task<bool> AnyAsync<T>(this IQueryable<T> source) => Task.FromResult(source.Any());
        public static Task<bool> AnyAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate) => Task.FromResult(source.Any(predicate));
        public static Task<int> CountAsync<T>(this IQueryable<T> source) => Task.FromResult(source.Count());
        public static Task<int> CountAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate) => Task.FromResult(source.Count(predicate));
        public static Task<decimal> SumAsync<T>(this IQueryable<T> source, Expression<Func<T, decimal>> selector) => Task.FromResult(source.Sum(selector));
        public static Task<int> SumAsync<T>(this IQueryable<T> source, Expression<Func<T, int>> selector) => Task.FromResult(source.Sum(selector));
        public static Task<Dictionary<TKey, TValue>> ToDictionaryAsync<T, TKey, TValue>(this IQueryable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector) where TKey : notnull =>
            Task.FromResult(source.AsEnumerable().ToDictionary(keySelector, valueSelector));

        public static async IAsyncEnumerable<TResult> SelectAwait<T, TResult>(this IEnumerable<T> source, Func<T, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }

        public static async IAsyncEnumerable<T> WhereAwait<T>(this IEnumerable<T> source, Func<T, ValueTask<bool>> predicate)
        {
            foreach (var item in source)
                if (await predicate(item))
                    yield return item;
        }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            Key = key;
            Prefixes = prefixes.ToList();
        }

        public string Key { get; protected set; }
        public List<string> Prefixes { get; protected set; }
        public int CacheTime { get; set; } = 60;

        public CacheKey Create(Func<object, object> createCacheKeyParameters, params object[] keyObjects) =>
            new(string.Format(Key, keyObjects.Select(createCacheKeyParameters).ToArray()), Prefixes.ToArray());
    }
}

namespace Nop.Services.Caching
{
    /// <summary>Clears a part's cached entries when one of its entities changes.</summary>
    public abstract class CacheEventConsumer<TEntity> : IConsumer<EntityInsertedEvent<TEntity>>, IConsumer<EntityUpdatedEvent<TEntity>>,
        IConsumer<EntityDeletedEvent<TEntity>> where TEntity : BaseEntity
    {
        protected IStaticCacheManager StaticCacheManager => Nop.Core.Infrastructure.EngineContext.Current.Resolve<IStaticCacheManager>();

        public Task HandleEventAsync(EntityInsertedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityUpdatedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);
        public Task HandleEventAsync(EntityDeletedEvent<TEntity> eventMessage) => ClearCacheAsync(eventMessage.Entity);

        protected virtual Task ClearCacheAsync(TEntity entity) => Task.CompletedTask;

        protected Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters) =>
            StaticCacheManager.RemoveByPrefixAsync(prefix, prefixParameters);
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
        Task InsertAddressAsync(Address address);
    }

    public class AddressService : IAddressService
    {
        private readonly IRepository<Address> _addressRepository;

        public AddressService(IRepository<Address> addressRepository) => _addressRepository = addressRepository;

        public Task<Address> GetAddressByIdAsync(int addressId) => _addressRepository.GetByIdAsync(addressId);

        public Task InsertAddressAsync(Address address) => _addressRepository.InsertAsync(address);
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<Country> GetCountryByAddressAsync(Address address);
    }

    public class CountryService : ICountryService
    {
        private readonly IRepository<Country> _countryRepository;

        public CountryService(IRepository<Country> countryRepository) => _countryRepository = countryRepository;

        public Task<Country> GetCountryByAddressAsync(Address address) => _countryRepository.GetByIdAsync(address?.CountryId ?? 0);
    }

    public interface IStateProvinceService
    {
        Task<StateProvince> GetStateProvinceByAddressAsync(Address address);
    }

    public class StateProvinceService : IStateProvinceService
    {
        private readonly IRepository<StateProvince> _stateProvinceRepository;

        public StateProvinceService(IRepository<StateProvince> stateProvinceRepository) => _stateProvinceRepository = stateProvinceRepository;

        public Task<StateProvince> GetStateProvinceByAddressAsync(Address address) => _stateProvinceRepository.GetByIdAsync(address?.StateProvinceId ?? 0);
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
        DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
        Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
    }

    /// <summary>The stand-in's users all live in UTC.</summary>
    public class DateTimeHelper : IDateTimeHelper
    {
        public Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            Task.FromResult(DateTime.SpecifyKind(dt, DateTimeKind.Utc));

        public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
            TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);

        public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Utc);
    }
}

namespace Nop.Services.Gdpr
{
    public interface IGdprService
    {
        Task<IList<GdprConsent>> GetAllConsentsAsync();
        Task<GdprConsent> GetConsentByIdAsync(int gdprConsentId);
        Task<bool?> IsConsentAcceptedAsync(int consentId, int customerId);
    }

    public class GdprService : IGdprService
    {
        private readonly IRepository<GdprConsent> _consentRepository;
        private readonly IRepository<GdprLog> _logRepository;

        public GdprService(IRepository<GdprConsent> consentRepository, IRepository<GdprLog> logRepository)
        {
            _consentRepository = consentRepository;
            _logRepository = logRepository;
        }

        public Task<IList<GdprConsent>> GetAllConsentsAsync() =>
            Task.FromResult<IList<GdprConsent>>(_consentRepository.Table.OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList());

        public Task<GdprConsent> GetConsentByIdAsync(int gdprConsentId) => _consentRepository.GetByIdAsync(gdprConsentId);

        /// <summary>The customer's last answer: request type 1 is "agreed", 2 "disagreed"; null when never asked.</summary>
        public Task<bool?> IsConsentAcceptedAsync(int consentId, int customerId)
        {
            var last = _logRepository.Table.Where(l => l.ConsentId == consentId && l.CustomerId == customerId)
                .OrderByDescending(l => l.CreatedOnUtc).ThenByDescending(l => l.Id).FirstOrDefault();
            return Task.FromResult<bool?>(last == null ? null : last.RequestTypeId == 1);
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermission
    {
        public static class Promotions
        {
            public const string CAMPAIGNS_CREATE_EDIT = "Promotions.CampaignsCreateEdit";
        }
    }

    public interface IAclService
    {
        Task<int[]> GetCustomerRoleIdsWithAccessAsync(int entityId, string entityName);
        Task<bool> AuthorizeAsync<TEntity>(TEntity entity, Customer customer) where TEntity : BaseEntity, IAclSupported;
        Task SaveAclAsync<TEntity>(TEntity entity, IList<int> selectedCustomerRoleIds) where TEntity : BaseEntity, IAclSupported;
    }

    public class AclService : IAclService
    {
        private readonly IRepository<AclRecord> _aclRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _mappingRepository;

        public AclService(IRepository<AclRecord> aclRepository, IRepository<CustomerCustomerRoleMapping> mappingRepository)
        {
            _aclRepository = aclRepository;
            _mappingRepository = mappingRepository;
        }

        public Task<int[]> GetCustomerRoleIdsWithAccessAsync(int entityId, string entityName) =>
            Task.FromResult(_aclRepository.Table.Where(a => a.EntityId == entityId && a.EntityName == entityName)
                .Select(a => a.CustomerRoleId).ToArray());

        public async Task<bool> AuthorizeAsync<TEntity>(TEntity entity, Customer customer) where TEntity : BaseEntity, IAclSupported
        {
            if (entity == null || customer == null)
                return false;
            if (!entity.SubjectToAcl)
                return true;
            var allowed = await GetCustomerRoleIdsWithAccessAsync(entity.Id, typeof(TEntity).Name);
            return _mappingRepository.Table.Any(m => m.CustomerId == customer.Id && allowed.Contains(m.CustomerRoleId));
        }

        public async Task SaveAclAsync<TEntity>(TEntity entity, IList<int> selectedCustomerRoleIds) where TEntity : BaseEntity, IAclSupported
        {
            var name = typeof(TEntity).Name;
            foreach (var record in _aclRepository.Table.Where(a => a.EntityId == entity.Id && a.EntityName == name).ToList())
                if (!selectedCustomerRoleIds.Contains(record.CustomerRoleId))
                    await _aclRepository.DeleteAsync(record);
            var existing = await GetCustomerRoleIdsWithAccessAsync(entity.Id, name);
            foreach (var roleId in selectedCustomerRoleIds.Except(existing))
                await _aclRepository.InsertAsync(new AclRecord { EntityId = entity.Id, EntityName = name, CustomerRoleId = roleId });
        }
    }
}

namespace Nop.Services.ScheduleTasks
{
    /// <summary>A job the host runs every ScheduleTask.Seconds, or at once through "Run now".</summary>
    public interface IScheduleTask
    {
        Task ExecuteAsync();
    }

    public interface IScheduleTaskService
    {
        Task<ScheduleTask> GetTaskByIdAsync(int taskId);
        Task<ScheduleTask> GetTaskByTypeAsync(string type);
        Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false);
        Task InsertTaskAsync(ScheduleTask task);
        Task UpdateTaskAsync(ScheduleTask task);
        Task DeleteTaskAsync(ScheduleTask task);
    }

    public class ScheduleTaskService : IScheduleTaskService
    {
        private readonly IRepository<ScheduleTask> _taskRepository;

        public ScheduleTaskService(IRepository<ScheduleTask> taskRepository) => _taskRepository = taskRepository;

        public Task<ScheduleTask> GetTaskByIdAsync(int taskId) => _taskRepository.GetByIdAsync(taskId);

        public Task<ScheduleTask> GetTaskByTypeAsync(string type) =>
            Task.FromResult(string.IsNullOrWhiteSpace(type) ? null : _taskRepository.Table.FirstOrDefault(t => t.Type == type.Trim()));

        public Task<IList<ScheduleTask>> GetAllTasksAsync(bool showHidden = false) =>
            Task.FromResult<IList<ScheduleTask>>(_taskRepository.Table.Where(t => showHidden || t.Enabled).OrderByDescending(t => t.Seconds).ToList());

        public Task InsertTaskAsync(ScheduleTask task) => _taskRepository.InsertAsync(task);

        public Task UpdateTaskAsync(ScheduleTask task) => _taskRepository.UpdateAsync(task);

        public Task DeleteTaskAsync(ScheduleTask task) => _taskRepository.DeleteAsync(task);
    }
}

namespace Nop.Services.Tax
{
    public interface ITaxService
    {
        Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer);
    }

    /// <summary>The stand-in charges no tax.</summary>
    public class TaxService : ITaxService
    {
        public Task<(decimal price, decimal taxRate)> GetProductPriceAsync(Product product, decimal price, bool includingTax, Customer customer) =>
            Task.FromResult((price, 0m));
    }
}

namespace Nop.Services.Orders
{
    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0);
        Task<(decimal unitPrice, decimal discountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts);
    }

    public class ShoppingCartService : IShoppingCartService
    {
        private readonly IRepository<ShoppingCartItem> _cartRepository;
        private readonly IRepository<Product> _productRepository;

        public ShoppingCartService(IRepository<ShoppingCartItem> cartRepository, IRepository<Product> productRepository)
        {
            _cartRepository = cartRepository;
            _productRepository = productRepository;
        }

        public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0)
        {
            var typeId = (int?)shoppingCartType;
            return Task.FromResult<IList<ShoppingCartItem>>(_cartRepository.Table.Where(i => i.CustomerId == customer.Id &&
                (typeId == null || i.ShoppingCartTypeId == typeId) && (storeId == 0 || i.StoreId == storeId)).ToList());
        }

        public async Task<(decimal unitPrice, decimal discountAmount, List<Nop.Core.Domain.Discounts.Discount> appliedDiscounts)> GetUnitPriceAsync(ShoppingCartItem shoppingCartItem, bool includeDiscounts) =>
            ((await _productRepository.GetByIdAsync(shoppingCartItem.ProductId))?.Price ?? 0, 0, new());
    }

    public interface IOrderTotalCalculationService
    {
        Task<decimal> ConvertRewardPointsToAmountAsync(int rewardPoints);
    }

    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
        private readonly RewardPointsSettings _rewardPointsSettings;

        public OrderTotalCalculationService(RewardPointsSettings rewardPointsSettings) => _rewardPointsSettings = rewardPointsSettings;

        public Task<decimal> ConvertRewardPointsToAmountAsync(int rewardPoints) =>
            Task.FromResult(rewardPoints <= 0 ? 0 : Math.Round(rewardPoints * _rewardPointsSettings.ExchangeRate, 2));
    }
}

namespace Nop.Services.Attributes
{
    public interface IAttributeService<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        Task<IList<TAttribute>> GetAllAttributesAsync();
        Task<TAttributeValue> GetAttributeValueByIdAsync(int id);
    }

    public class AttributeService<TAttribute, TAttributeValue> : IAttributeService<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        private readonly IRepository<TAttribute> _attributeRepository;
        private readonly IRepository<TAttributeValue> _valueRepository;

        public AttributeService(IRepository<TAttribute> attributeRepository, IRepository<TAttributeValue> valueRepository)
        {
            _attributeRepository = attributeRepository;
            _valueRepository = valueRepository;
        }

        public Task<IList<TAttribute>> GetAllAttributesAsync() => Task.FromResult<IList<TAttribute>>(_attributeRepository.Table.OrderBy(a => a.Id).ToList());

        public Task<TAttributeValue> GetAttributeValueByIdAsync(int id) => _valueRepository.GetByIdAsync(id);
    }

    /// <summary>Reads attribute XML: &lt;Attributes&gt;&lt;Attribute ID="1"&gt;&lt;Value&gt;v&lt;/Value&gt;&lt;/Attribute&gt;&lt;/Attributes&gt;.</summary>
    public interface IAttributeParser<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        Task<IList<TAttribute>> ParseAttributesAsync(string attributesXml);
        IList<string> ParseValues(string attributesXml, int attributeId);
    }

    public class AttributeParser<TAttribute, TAttributeValue> : IAttributeParser<TAttribute, TAttributeValue> where TAttribute : BaseEntity where TAttributeValue : BaseEntity
    {
        private readonly IRepository<TAttribute> _attributeRepository;

        public AttributeParser(IRepository<TAttribute> attributeRepository) => _attributeRepository = attributeRepository;

        internal static IEnumerable<XElement> Attributes(string attributesXml) =>
            string.IsNullOrWhiteSpace(attributesXml) ? [] : XDocument.Parse(attributesXml).Root?.Elements("Attribute") ?? [];

        public Task<IList<TAttribute>> ParseAttributesAsync(string attributesXml)
        {
            var ids = Attributes(attributesXml).Select(a => (int?)a.Attribute("ID") ?? 0).ToList();
            return Task.FromResult<IList<TAttribute>>(_attributeRepository.Table.Where(a => ids.Contains(a.Id)).ToList());
        }

        public IList<string> ParseValues(string attributesXml, int attributeId) =>
            Attributes(attributesXml).Where(a => (int?)a.Attribute("ID") == attributeId)
                .SelectMany(a => a.Elements("AttributeValue").Select(v => (string)v.Element("Value") ?? "")).ToList();
    }
}

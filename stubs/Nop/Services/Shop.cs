// Host stand-in: the shop's catalog, order, customer, discount, currency, picture and URL services, written from the parts' callers.
using System.Globalization;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Discounts;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Task<IList<Product>> GetProductsByIdsAsync(int[] productIds);
        Task<IPagedList<ProductReview>> GetAllProductReviewsAsync(int customerId = 0, bool? approved = null, int productId = 0, int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductReview> _reviewRepository;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductReview> reviewRepository)
        {
            _productRepository = productRepository;
            _reviewRepository = reviewRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        public Task<IList<Product>> GetProductsByIdsAsync(int[] productIds) =>
            Task.FromResult<IList<Product>>(_productRepository.Table.Where(p => productIds.Contains(p.Id) && !p.Deleted).ToList());

        public Task<IPagedList<ProductReview>> GetAllProductReviewsAsync(int customerId = 0, bool? approved = null, int productId = 0, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<ProductReview>>(new PagedList<ProductReview>(_reviewRepository.Table.Where(r => (customerId == 0 || r.CustomerId == customerId) &&
                (approved == null || r.IsApproved == approved) && (productId == 0 || r.ProductId == productId)).OrderBy(r => r.Id).ToList(), pageIndex, pageSize));
    }

    public interface ICategoryService
    {
        Category GetCategoryById(int categoryId);
        Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    }

    public class CategoryService : ICategoryService
    {
        private readonly Nop.Core.Data.IRepository<Category> _categoryRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;

        public CategoryService(Nop.Core.Data.IRepository<Category> categoryRepository, IRepository<ProductCategory> productCategoryRepository)
        {
            _categoryRepository = categoryRepository;
            _productCategoryRepository = productCategoryRepository;
        }

        public Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false) =>
            Task.FromResult<IList<ProductCategory>>(_productCategoryRepository.Table.Where(pc => pc.ProductId == productId).OrderBy(pc => pc.DisplayOrder).ToList());

        public Category GetCategoryById(int categoryId) => _categoryRepository.GetById(categoryId);
    }

    public interface IManufacturerService
    {
        Manufacturer GetManufacturerById(int manufacturerId);
        Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
    }

    public class ManufacturerService : IManufacturerService
    {
        private readonly Nop.Core.Data.IRepository<Manufacturer> _manufacturerRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;

        public ManufacturerService(Nop.Core.Data.IRepository<Manufacturer> manufacturerRepository, IRepository<ProductManufacturer> productManufacturerRepository)
        {
            _manufacturerRepository = manufacturerRepository;
            _productManufacturerRepository = productManufacturerRepository;
        }

        public Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false) =>
            Task.FromResult<IList<ProductManufacturer>>(_productManufacturerRepository.Table.Where(pm => pm.ProductId == productId).OrderBy(pm => pm.DisplayOrder).ToList());

        public Manufacturer GetManufacturerById(int manufacturerId) => _manufacturerRepository.GetById(manufacturerId);
    }

    public interface IPriceFormatter
    {
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, string currencyCode, int languageId, bool priceIncludesTax);
        Task<string> FormatPriceAsync(decimal price) => FormatPriceAsync(price, true, (Currency)null);
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency) =>
            FormatPriceAsync(price, showCurrency, targetCurrency, 0, false);
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency, int languageId, bool priceIncludesTax);
    }

    public class PriceFormatter : IPriceFormatter
    {
        private readonly IRepository<Currency> _currencyRepository;

        public PriceFormatter(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

        public Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency, int languageId, bool priceIncludesTax) =>
            FormatPriceAsync(price, showCurrency, targetCurrency?.CurrencyCode ?? _currencyRepository.Table.OrderBy(c => c.DisplayOrder).Select(c => c.CurrencyCode).FirstOrDefault(), languageId, priceIncludesTax);

        public Task<string> FormatPriceAsync(decimal price, bool showCurrency, string currencyCode, int languageId, bool priceIncludesTax)
        {
            var currency = _currencyRepository.Table.FirstOrDefault(c => c.CurrencyCode == currencyCode);
            var text = currency?.DisplayLocale is { Length: > 0 } locale
                ? price.ToString("C", new CultureInfo(locale))
                : price.ToString("N2", CultureInfo.InvariantCulture);
            if (showCurrency && currency?.DisplayLocale is not { Length: > 0 })
                text = $"{text} ({currencyCode})";
            return Task.FromResult(text);
        }
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
        Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int customerId = 0, int pageIndex = 0, int pageSize = int.MaxValue);
        Task<IPagedList<Order>> SearchOrdersAsync(int storeId, int customerId, DateTime? createdFromUtc, DateTime? createdToUtc, int pageIndex = 0, int pageSize = int.MaxValue);
    }

    public class OrderService : IOrderService
    {
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;

        public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository)
        {
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
        }

        public Task<Order> GetOrderByIdAsync(int orderId) => _orderRepository.GetByIdAsync(orderId);

        public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) =>
            Task.FromResult<IList<OrderItem>>(_orderItemRepository.Table.Where(i => i.OrderId == orderId).OrderBy(i => i.Id).ToList());

        public Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int customerId = 0, int pageIndex = 0, int pageSize = int.MaxValue) =>
            SearchOrdersAsync(storeId, customerId, null, null, pageIndex, pageSize);

        public Task<IPagedList<Order>> SearchOrdersAsync(int storeId, int customerId, DateTime? createdFromUtc, DateTime? createdToUtc, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var orders = _orderRepository.Table.Where(o => !o.Deleted &&
                (storeId == 0 || o.StoreId == storeId) && (customerId == 0 || o.CustomerId == customerId) &&
                (createdFromUtc == null || o.CreatedOnUtc >= createdFromUtc) && (createdToUtc == null || o.CreatedOnUtc <= createdToUtc));
            return Task.FromResult<IPagedList<Order>>(new PagedList<Order>(orders.OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id).ToList(), pageIndex, pageSize));
        }
    }

    public interface IRewardPointService
    {
        Task<IList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId = 0);
        Task<int> AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "");
        Task<int> GetRewardPointsBalanceAsync(int customerId, int storeId);
    }

    public class RewardPointService : IRewardPointService
    {
        private readonly IRepository<RewardPointsHistory> _historyRepository;

        public RewardPointService(IRepository<RewardPointsHistory> historyRepository) => _historyRepository = historyRepository;

        public Task<IList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId = 0) =>
            Task.FromResult<IList<RewardPointsHistory>>(_historyRepository.Table
                .Where(h => customerId == 0 || h.CustomerId == customerId).OrderByDescending(h => h.Id).ToList());

        public Task<int> GetRewardPointsBalanceAsync(int customerId, int storeId) =>
            Task.FromResult(_historyRepository.Table.Where(h => h.CustomerId == customerId && (storeId == 0 || h.StoreId == storeId)).Sum(h => (int?)h.Points) ?? 0);

        public async Task<int> AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "")
        {
            var balance = _historyRepository.Table.Where(h => h.CustomerId == customer.Id && h.StoreId == storeId).Sum(h => h.Points);
            var entry = new RewardPointsHistory
            {
                CustomerId = customer.Id,
                StoreId = storeId,
                Points = points,
                PointsBalance = balance + points,
                Message = message,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _historyRepository.InsertAsync(entry);
            return entry.Id;
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task UpdateCustomerAsync(Customer customer);
        Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName);
        Task<bool> IsRegisteredAsync(Customer customer) => IsInCustomerRoleAsync(customer, NopCustomerDefaults.RegisteredRoleName);
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<Customer> GetCustomerByEmailAsync(string email);
        Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
        Task<IPagedList<Customer>> GetAllCustomersAsync(int[] customerRoleIds = null, int dayOfBirth = 0, int monthOfBirth = 0, int pageIndex = 0, int pageSize = int.MaxValue);
        Task<Address> GetCustomerBillingAddressAsync(Customer customer);
        Task<Address> GetCustomerShippingAddressAsync(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<CustomerRole> _roleRepository;
        private readonly IRepository<CustomerCustomerRoleMapping> _mappingRepository;

        public CustomerService(IRepository<Customer> customerRepository, IRepository<CustomerRole> roleRepository,
            IRepository<CustomerCustomerRoleMapping> mappingRepository)
        {
            _customerRepository = customerRepository;
            _roleRepository = roleRepository;
            _mappingRepository = mappingRepository;
        }

        public Task UpdateCustomerAsync(Customer customer) => _customerRepository.UpdateAsync(customer);

        public Task<Customer> GetCustomerByIdAsync(int customerId) => _customerRepository.GetByIdAsync(customerId);

        public Task<Customer> GetCustomerByEmailAsync(string email) =>
            Task.FromResult(string.IsNullOrWhiteSpace(email) ? null : _customerRepository.Table.Where(c => c.Email == email.Trim()).OrderBy(c => c.Id).FirstOrDefault());

        public Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName) =>
            Task.FromResult(_roleRepository.Table.FirstOrDefault(r => r.SystemName == systemName));

        public Task<IPagedList<Customer>> GetAllCustomersAsync(int[] customerRoleIds = null, int dayOfBirth = 0, int monthOfBirth = 0, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var customers = _customerRepository.Table.Where(c => !c.Deleted);
            if (customerRoleIds?.Length > 0)
                customers = customers.Where(c => _mappingRepository.Table.Any(m => m.CustomerId == c.Id && customerRoleIds.Contains(m.CustomerRoleId)));
            var list = customers.OrderBy(c => c.Id).ToList()
                .Where(c => (dayOfBirth == 0 || c.DateOfBirth?.Day == dayOfBirth) && (monthOfBirth == 0 || c.DateOfBirth?.Month == monthOfBirth)).ToList();
            return Task.FromResult<IPagedList<Customer>>(new PagedList<Customer>(list, pageIndex, pageSize));
        }

        public Task<Address> GetCustomerBillingAddressAsync(Customer customer) => EngineContext.Current.Resolve<IRepository<Address>>().GetByIdAsync(customer.BillingAddressId);

        public Task<Address> GetCustomerShippingAddressAsync(Customer customer) => EngineContext.Current.Resolve<IRepository<Address>>().GetByIdAsync(customer.ShippingAddressId);

        public Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName) =>
            Task.FromResult((from m in _mappingRepository.Table
                             join r in _roleRepository.Table on m.CustomerRoleId equals r.Id
                             where m.CustomerId == customer.Id && r.Active && r.SystemName == customerRoleSystemName
                             select r).Any());
    }
}

namespace Nop.Services.Discounts
{
    public interface IDiscountService
    {
        Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null);
        Task InsertDiscountAsync(Discount discount);
    }

    public class DiscountService : IDiscountService
    {
        private readonly IRepository<Discount> _discountRepository;

        public DiscountService(IRepository<Discount> discountRepository) => _discountRepository = discountRepository;

        public Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null)
        {
            var typeId = (int?)discountType;
            return Task.FromResult<IList<Discount>>(_discountRepository.Table
                .Where(d => typeId == null || d.DiscountTypeId == typeId).OrderBy(d => d.Id).ToList());
        }

        public Task InsertDiscountAsync(Discount discount) => _discountRepository.InsertAsync(discount);
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
        decimal ConvertCurrency(decimal amount, decimal exchangeRate);
        Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0);
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency) => Task.FromResult(ConvertCurrency(amount, targetCurrency?.Rate ?? 1));
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly IRepository<Currency> _currencyRepository;

        public CurrencyService(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

        public Task<Currency> GetCurrencyByIdAsync(int currencyId) => _currencyRepository.GetByIdAsync(currencyId);

        public decimal ConvertCurrency(decimal amount, decimal exchangeRate) => exchangeRate == 0 ? amount : amount * exchangeRate;

        public Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Currency>>(_currencyRepository.Table.Where(c => showHidden || c.Published).OrderBy(c => c.DisplayOrder).ToList());
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);
        string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true);
        Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true) =>
            Task.FromResult(GetPictureUrl(pictureId, targetSize, showDefaultPicture));
        Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true, string storeLocation = null) =>
            Task.FromResult((picture == null && !showDefaultPicture ? "" : (storeLocation ?? "/").TrimEnd('/') + GetPictureUrl(picture?.Id ?? 0, targetSize, showDefaultPicture), picture));
    }

    /// <summary>Pictures are served whole from /images/{id}; the size asked for is not applied.</summary>
    public class PictureService : IPictureService
    {
        private readonly IRepository<Picture> _pictureRepository;
        private readonly IRepository<ProductPicture> _productPictureRepository;
        private readonly IWebHelper _webHelper;

        public PictureService(IRepository<Picture> pictureRepository, IRepository<ProductPicture> productPictureRepository, IWebHelper webHelper)
        {
            _pictureRepository = pictureRepository;
            _productPictureRepository = productPictureRepository;
            _webHelper = webHelper;
        }

        public Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0)
        {
            var pictures = from pp in _productPictureRepository.Table
                           join p in _pictureRepository.Table on pp.PictureId equals p.Id
                           where pp.ProductId == productId
                           orderby pp.DisplayOrder, pp.Id
                           select p;
            return Task.FromResult<IList<Picture>>((recordsToReturn > 0 ? pictures.Take(recordsToReturn) : pictures).ToList());
        }

        public string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true) =>
            !_pictureRepository.Table.Any(p => p.Id == pictureId) ? string.Empty : $"{_webHelper.GetStoreLocation()}images/{pictureId}";
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync<T>(T entity) where T : BaseEntity;
        Task<string> GetSeNameAsync<T>(T entity, int? languageId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity =>
            GetSeNameAsync(entity);
    }

    public class UrlRecordService : IUrlRecordService
    {
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public UrlRecordService(IRepository<UrlRecord> urlRecordRepository) => _urlRecordRepository = urlRecordRepository;

        public Task<string> GetSeNameAsync<T>(T entity) where T : BaseEntity
        {
            var name = typeof(T).Name;
            return Task.FromResult(_urlRecordRepository.Table
                .Where(u => u.EntityId == entity.Id && u.EntityName == name && u.IsActive)
                .Select(u => u.Slug).FirstOrDefault() ?? string.Empty);
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        IList<Store> GetAllStores(bool showHidden = false);
        Task<IList<Store>> GetAllStoresAsync() => Task.FromResult(GetAllStores());
        Task<Store> GetStoreByIdAsync(int storeId) => Task.FromResult(GetAllStores().FirstOrDefault(s => s.Id == storeId));
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository) => _storeRepository = storeRepository;

        public IList<Store> GetAllStores(bool showHidden = false) =>
            _storeRepository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList();
    }

    public interface IStoreMappingService
    {
        int[] GetStoresIdsWithAccess<T>(T entity) where T : BaseEntity, IStoreMappingSupported;
        IList<StoreMapping> GetStoreMappings<T>(T entity) where T : BaseEntity, IStoreMappingSupported;
        void InsertStoreMapping<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported;
        void DeleteStoreMapping(StoreMapping storeMapping);
    }

    public class StoreMappingService : IStoreMappingService
    {
        private readonly Nop.Core.Data.IRepository<StoreMapping> _storeMappingRepository;

        public StoreMappingService(Nop.Core.Data.IRepository<StoreMapping> storeMappingRepository) => _storeMappingRepository = storeMappingRepository;

        public IList<StoreMapping> GetStoreMappings<T>(T entity) where T : BaseEntity, IStoreMappingSupported
        {
            var entityName = typeof(T).Name;
            return _storeMappingRepository.Table.Where(sm => sm.EntityId == entity.Id && sm.EntityName == entityName).ToList();
        }

        public int[] GetStoresIdsWithAccess<T>(T entity) where T : BaseEntity, IStoreMappingSupported =>
            GetStoreMappings(entity).Select(sm => sm.StoreId).ToArray();

        public void InsertStoreMapping<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported =>
            _storeMappingRepository.Insert(new StoreMapping { EntityId = entity.Id, EntityName = typeof(T).Name, StoreId = storeId });

        public void DeleteStoreMapping(StoreMapping storeMapping) => _storeMappingRepository.Delete(storeMapping);
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TEntity, TPropType>(int entityId, string key, int storeId = 0, TPropType defaultValue = default);
        Task SaveAttributeAsync<TEntity, TPropType>(int entityId, string key, TPropType value, int storeId = 0);
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _attributeRepository;

        public GenericAttributeService(IRepository<GenericAttribute> attributeRepository) => _attributeRepository = attributeRepository;

        public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default) =>
            Get(entity.GetType().Name, entity.Id, key, storeId, defaultValue);

        public Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0) =>
            Save(entity.GetType().Name, entity.Id, key, value, storeId);

        private GenericAttribute Find<TEntity>(int entityId, string key, int storeId) => Find(typeof(TEntity).Name, entityId, key, storeId);

        private GenericAttribute Find(string group, int entityId, string key, int storeId)
        {
            return _attributeRepository.Table.FirstOrDefault(a => a.EntityId == entityId && a.KeyGroup == group && a.Key == key && a.StoreId == storeId);
        }

        public Task<TPropType> GetAttributeAsync<TEntity, TPropType>(int entityId, string key, int storeId = 0, TPropType defaultValue = default) =>
            Get(typeof(TEntity).Name, entityId, key, storeId, defaultValue);

        private Task<TPropType> Get<TPropType>(string group, int entityId, string key, int storeId, TPropType defaultValue)
        {
            var attribute = Find(group, entityId, key, storeId);
            return Task.FromResult(attribute == null
                ? defaultValue
                : (TPropType)System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value));
        }

        public Task SaveAttributeAsync<TEntity, TPropType>(int entityId, string key, TPropType value, int storeId = 0) =>
            Save(typeof(TEntity).Name, entityId, key, value, storeId);

        private async Task Save<TPropType>(string group, int entityId, string key, TPropType value, int storeId)
        {
            var text = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            var attribute = Find(group, entityId, key, storeId);
            if (attribute == null)
                await _attributeRepository.InsertAsync(new GenericAttribute { EntityId = entityId, KeyGroup = group, Key = key, Value = text, StoreId = storeId });
            else
            {
                attribute.Value = text;
                await _attributeRepository.UpdateAsync(attribute);
            }
        }
    }
}

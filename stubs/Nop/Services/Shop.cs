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
        Product GetProductById(int productId);
        int GetTotalStockQuantity(Product product, bool useReservedQuantity = true, int warehouseId = 0);
        IList<Product> GetAllProductsDisplayedOnHomepage();
        IPagedList<Product> SearchProducts(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null, int manufacturerId = 0,
            int storeId = 0, string keywords = null, bool showHidden = false);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductCategory> productCategoryRepository)
        {
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        public Product GetProductById(int productId) => _productRepository.GetByIdAsync(productId).Result;

        public int GetTotalStockQuantity(Product product, bool useReservedQuantity = true, int warehouseId = 0) => product.StockQuantity;

        public IList<Product> GetAllProductsDisplayedOnHomepage() =>
            _productRepository.Table.Where(p => p.ShowOnHomepage && p.Published && !p.Deleted).OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList();

        /// <summary>Published products, by category, manufacturer and name words; the stand-in has one store and no ACL on products.</summary>
        public IPagedList<Product> SearchProducts(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null, int manufacturerId = 0,
            int storeId = 0, string keywords = null, bool showHidden = false)
        {
            var query = _productRepository.Table.Where(p => !p.Deleted && (showHidden || p.Published));
            if (categoryIds?.Any(id => id > 0) == true)
                query = query.Where(p => _productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && categoryIds.Contains(pc.CategoryId)));
            if (manufacturerId > 0)
                query = query.Where(p => EngineContext.Current.Resolve<IRepository<ProductManufacturer>>().Table.Any(pm => pm.ProductId == p.Id && pm.ManufacturerId == manufacturerId));
            if (!string.IsNullOrWhiteSpace(keywords))
                query = query.Where(p => p.Name.Contains(keywords));
            return new PagedList<Product>(query.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList(), pageIndex, pageSize);
        }
    }

    public interface ICategoryService
    {
        Category GetCategoryById(int categoryId);
        IList<Category> GetAllCategories(int storeId = 0, bool showHidden = false, bool loadCacheableCopy = true);
        string GetFormattedBreadCrumb(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0);
    }

    public class CategoryService : ICategoryService
    {
        private readonly Nop.Core.Data.IRepository<Category> _categoryRepository;

        public CategoryService(Nop.Core.Data.IRepository<Category> categoryRepository) => _categoryRepository = categoryRepository;

        public Category GetCategoryById(int categoryId) => _categoryRepository.GetById(categoryId);

        public IList<Category> GetAllCategories(int storeId = 0, bool showHidden = false, bool loadCacheableCopy = true) =>
            _categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published)).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList();

        /// <summary>The stand-in's categories have no parents: the crumb is the name.</summary>
        public string GetFormattedBreadCrumb(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0) =>
            category?.Name ?? string.Empty;
    }

    public interface IManufacturerService
    {
        Manufacturer GetManufacturerById(int manufacturerId);
        IPagedList<Manufacturer> GetAllManufacturers(string manufacturerName = "", int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false);
    }

    public class ManufacturerService : IManufacturerService
    {
        private readonly Nop.Core.Data.IRepository<Manufacturer> _manufacturerRepository;

        public ManufacturerService(Nop.Core.Data.IRepository<Manufacturer> manufacturerRepository) => _manufacturerRepository = manufacturerRepository;

        public Manufacturer GetManufacturerById(int manufacturerId) => _manufacturerRepository.GetById(manufacturerId);

        public IPagedList<Manufacturer> GetAllManufacturers(string manufacturerName = "", int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false) =>
            new PagedList<Manufacturer>(_manufacturerRepository.Table
                .Where(m => !m.Deleted && (showHidden || m.Published) && (string.IsNullOrEmpty(manufacturerName) || m.Name.Contains(manufacturerName)))
                .OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToList(), pageIndex, pageSize);
    }

    public interface ISpecificationAttributeService
    {
        IPagedList<SpecificationAttribute> GetSpecificationAttributes(int pageIndex = 0, int pageSize = int.MaxValue);
        SpecificationAttributeOption GetSpecificationAttributeOptionById(int specificationAttributeOption);
        IList<SpecificationAttributeOption> GetSpecificationAttributeOptionsBySpecificationAttribute(int specificationAttributeId);
    }

    public class SpecificationAttributeService : ISpecificationAttributeService
    {
        private readonly Nop.Core.Data.IRepository<SpecificationAttribute> _attributeRepository;
        private readonly Nop.Core.Data.IRepository<SpecificationAttributeOption> _optionRepository;

        public SpecificationAttributeService(Nop.Core.Data.IRepository<SpecificationAttribute> attributeRepository,
            Nop.Core.Data.IRepository<SpecificationAttributeOption> optionRepository)
        {
            _attributeRepository = attributeRepository;
            _optionRepository = optionRepository;
        }

        public IPagedList<SpecificationAttribute> GetSpecificationAttributes(int pageIndex = 0, int pageSize = int.MaxValue) =>
            new PagedList<SpecificationAttribute>(_attributeRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList(), pageIndex, pageSize);

        public SpecificationAttributeOption GetSpecificationAttributeOptionById(int specificationAttributeOption) =>
            _optionRepository.GetById(specificationAttributeOption);

        public IList<SpecificationAttributeOption> GetSpecificationAttributeOptionsBySpecificationAttribute(int specificationAttributeId) =>
            _optionRepository.Table.Where(o => o.SpecificationAttributeId == specificationAttributeId).OrderBy(o => o.DisplayOrder).ThenBy(o => o.Id).ToList();
    }

    public static class TierPriceExtensions
    {
        public static IEnumerable<TierPrice> FilterByStore(this IEnumerable<TierPrice> source, int storeId) =>
            source.Where(tp => tp.StoreId == 0 || tp.StoreId == storeId);

        public static IEnumerable<TierPrice> FilterForCustomer(this IEnumerable<TierPrice> source, Customer customer)
        {
            var roleIds = customer?.CustomerRoles.Where(r => r.Active).Select(r => r.Id).ToList() ?? new List<int>();
            return source.Where(tp => !tp.CustomerRoleId.HasValue || roleIds.Contains(tp.CustomerRoleId.Value));
        }

        public static IEnumerable<TierPrice> FilterByDate(this IEnumerable<TierPrice> source, DateTime? date = null)
        {
            var now = date ?? DateTime.UtcNow;
            return source.Where(tp => (!tp.StartDateTimeUtc.HasValue || tp.StartDateTimeUtc <= now) && (!tp.EndDateTimeUtc.HasValue || tp.EndDateTimeUtc >= now));
        }
    }

    public interface IPriceFormatter
    {
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, string currencyCode, int languageId, bool priceIncludesTax);
    }

    public class PriceFormatter : IPriceFormatter
    {
        private readonly IRepository<Currency> _currencyRepository;

        public PriceFormatter(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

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

        public Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int customerId = 0, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var orders = _orderRepository.Table.Where(o => !o.Deleted &&
                (storeId == 0 || o.StoreId == storeId) && (customerId == 0 || o.CustomerId == customerId));
            return Task.FromResult<IPagedList<Order>>(new PagedList<Order>(orders.OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id).ToList(), pageIndex, pageSize));
        }
    }

    public interface IRewardPointService
    {
        Task<IList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId = 0);
        Task<int> AddRewardPointsHistoryEntryAsync(Customer customer, int points, int storeId, string message = "");
    }

    public class RewardPointService : IRewardPointService
    {
        private readonly IRepository<RewardPointsHistory> _historyRepository;

        public RewardPointService(IRepository<RewardPointsHistory> historyRepository) => _historyRepository = historyRepository;

        public Task<IList<RewardPointsHistory>> GetRewardPointsHistoryAsync(int customerId = 0) =>
            Task.FromResult<IList<RewardPointsHistory>>(_historyRepository.Table
                .Where(h => customerId == 0 || h.CustomerId == customerId).OrderByDescending(h => h.Id).ToList());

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
        IList<CustomerRole> GetAllCustomerRoles(bool showHidden = false);
        Task UpdateCustomerAsync(Customer customer);
        Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName);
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

        public IList<CustomerRole> GetAllCustomerRoles(bool showHidden = false) =>
            _roleRepository.Table.Where(r => showHidden || r.Active).OrderBy(r => r.Name).ToList();

        public Task UpdateCustomerAsync(Customer customer) => _customerRepository.UpdateAsync(customer);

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
        IList<Discount> GetAllDiscounts(DiscountType? discountType = null, string couponCode = null, string discountName = null, bool showHidden = false) =>
            GetAllDiscountsAsync(discountType).Result;
        Task InsertDiscountAsync(Discount discount);
        Discount GetDiscountById(int discountId);
        DiscountValidationResult ValidateDiscount(Discount discount, Customer customer);
    }

    public class DiscountValidationResult
    {
        public bool IsValid { get; set; }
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

        public Discount GetDiscountById(int discountId) => _discountRepository.GetByIdAsync(discountId).Result;

        /// <summary>Valid within its dates; the stand-in has no coupon codes and no other requirements.</summary>
        public DiscountValidationResult ValidateDiscount(Discount discount, Customer customer)
        {
            var now = DateTime.UtcNow;
            return new DiscountValidationResult
            {
                IsValid = discount != null && !discount.RequiresCouponCode &&
                          (!discount.StartDateUtc.HasValue || discount.StartDateUtc <= now) && (!discount.EndDateUtc.HasValue || discount.EndDateUtc >= now)
            };
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
        decimal ConvertCurrency(decimal amount, decimal exchangeRate);
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly IRepository<Currency> _currencyRepository;

        public CurrencyService(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

        public Task<Currency> GetCurrencyByIdAsync(int currencyId) => _currencyRepository.GetByIdAsync(currencyId);

        public decimal ConvertCurrency(decimal amount, decimal exchangeRate) => exchangeRate == 0 ? amount : amount * exchangeRate;
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);
        string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true);
        string GetPictureUrl(Picture picture, int targetSize = 0, bool showDefaultPicture = true) =>
            picture == null ? string.Empty : GetPictureUrl(picture.Id, targetSize, showDefaultPicture);
        Picture GetPictureById(int pictureId);
        void DeletePicture(Picture picture);
        Picture InsertPicture(byte[] pictureBinary, string mimeType, string seoFilename, string altAttribute = null, string titleAttribute = null,
            bool isNew = true, bool validateBinary = true);
        string GetPictureSeName(string name);
        Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true) =>
            Task.FromResult(GetPictureUrl(pictureId, targetSize, showDefaultPicture));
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

        public Picture GetPictureById(int pictureId) => _pictureRepository.GetByIdAsync(pictureId).Result;

        public void DeletePicture(Picture picture)
        {
            var binaries = EngineContext.Current.Resolve<IRepository<PictureBinary>>();
            foreach (var binary in binaries.Table.Where(b => b.PictureId == picture.Id).ToList())
                binaries.DeleteAsync(binary).GetAwaiter().GetResult();
            _pictureRepository.DeleteAsync(picture).GetAwaiter().GetResult();
        }

        public Picture InsertPicture(byte[] pictureBinary, string mimeType, string seoFilename, string altAttribute = null, string titleAttribute = null,
            bool isNew = true, bool validateBinary = true)
        {
            var picture = new Picture { MimeType = mimeType, SeoFilename = seoFilename };
            _pictureRepository.InsertAsync(picture).GetAwaiter().GetResult();
            EngineContext.Current.Resolve<IRepository<PictureBinary>>().InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = pictureBinary }).GetAwaiter().GetResult();
            return picture;
        }

        /// <summary>A file-name-safe lower-case form of the name.</summary>
        public string GetPictureSeName(string name) =>
            System.Text.RegularExpressions.Regex.Replace((name ?? "").Trim().ToLowerInvariant(), "[^a-z0-9_.-]+", "-");

        public string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true) =>
            !_pictureRepository.Table.Any(p => p.Id == pictureId) ? string.Empty : $"{_webHelper.GetStoreLocation()}images/{pictureId}";
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<string> GetSeNameAsync<T>(T entity) where T : BaseEntity;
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
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _attributeRepository;

        public GenericAttributeService(IRepository<GenericAttribute> attributeRepository) => _attributeRepository = attributeRepository;

        private GenericAttribute Find<TEntity>(int entityId, string key, int storeId)
        {
            var group = typeof(TEntity).Name;
            return _attributeRepository.Table.FirstOrDefault(a => a.EntityId == entityId && a.KeyGroup == group && a.Key == key && a.StoreId == storeId);
        }

        public Task<TPropType> GetAttributeAsync<TEntity, TPropType>(int entityId, string key, int storeId = 0, TPropType defaultValue = default)
        {
            var attribute = Find<TEntity>(entityId, key, storeId);
            return Task.FromResult(attribute == null
                ? defaultValue
                : (TPropType)System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value));
        }

        public async Task SaveAttributeAsync<TEntity, TPropType>(int entityId, string key, TPropType value, int storeId = 0)
        {
            var text = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            var attribute = Find<TEntity>(entityId, key, storeId);
            if (attribute == null)
                await _attributeRepository.InsertAsync(new GenericAttribute { EntityId = entityId, KeyGroup = typeof(TEntity).Name, Key = key, Value = text, StoreId = storeId });
            else
            {
                attribute.Value = text;
                await _attributeRepository.UpdateAsync(attribute);
            }
        }
    }
}

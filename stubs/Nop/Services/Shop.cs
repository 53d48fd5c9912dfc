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
        Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync();
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, ProductSortingEnum orderBy = ProductSortingEnum.Position);
        Task<int> GetTotalStockQuantityAsync(Product product);
        Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store);
        Task<IList<DiscountProductMapping>> GetAllDiscountsAppliedToProductAsync(int productId);
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
        private readonly IRepository<ProductAttributeCombination> _combinationRepository;
        private readonly IRepository<TierPrice> _tierPriceRepository;
        private readonly IRepository<DiscountProductMapping> _discountMappingRepository;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository, IRepository<ProductAttributeCombination> combinationRepository,
            IRepository<TierPrice> tierPriceRepository, IRepository<DiscountProductMapping> discountMappingRepository)
        {
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _productManufacturerRepository = productManufacturerRepository;
            _combinationRepository = combinationRepository;
            _tierPriceRepository = tierPriceRepository;
            _discountMappingRepository = discountMappingRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        public Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
        {
            var products = _productRepository.Table.Where(p => productIds.Contains(p.Id) && !p.Deleted).ToList();
            return Task.FromResult<IList<Product>>(productIds.Select(id => products.FirstOrDefault(p => p.Id == id)).Where(p => p != null).ToList());
        }

        public Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync() =>
            Task.FromResult<IList<Product>>(_productRepository.Table.Where(p => p.Published && !p.Deleted && p.ShowOnHomepage)
                .OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList());

        /// <summary>Published products, of the categories and manufacturers when given.</summary>
        public Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            IList<int> manufacturerIds = null, int storeId = 0, int vendorId = 0, ProductSortingEnum orderBy = ProductSortingEnum.Position)
        {
            var query = _productRepository.Table.Where(p => p.Published && !p.Deleted && p.VisibleIndividually);
            if (categoryIds?.Any(id => id > 0) == true)
                query = query.Where(p => _productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && categoryIds.Contains(pc.CategoryId)));
            if (manufacturerIds?.Any(id => id > 0) == true)
                query = query.Where(p => _productManufacturerRepository.Table.Any(pm => pm.ProductId == p.Id && manufacturerIds.Contains(pm.ManufacturerId)));
            return ProductSortingExtensions.OrderBy(query, null, null, orderBy).ToPagedListAsync(pageIndex, pageSize);
        }

        public Task<int> GetTotalStockQuantityAsync(Product product) =>
            Task.FromResult(product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes
                ? _combinationRepository.Table.Where(c => c.ProductId == product.Id).Sum(c => c.StockQuantity)
                : product.StockQuantity);

        public Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store) =>
            Task.FromResult<IList<TierPrice>>(_tierPriceRepository.Table
                .Where(tp => tp.ProductId == product.Id && (tp.StoreId == 0 || tp.StoreId == store.Id)).OrderBy(tp => tp.Quantity).ToList());

        public Task<IList<DiscountProductMapping>> GetAllDiscountsAppliedToProductAsync(int productId) =>
            Task.FromResult<IList<DiscountProductMapping>>(_discountMappingRepository.Table.Where(m => m.EntityId == productId).ToList());
    }

    public interface ICategoryService
    {
        Category GetCategoryById(int categoryId);
        Task<Category> GetCategoryByIdAsync(int categoryId) => Task.FromResult(GetCategoryById(categoryId));
        Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);
        Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0) =>
            Task.FromResult(category?.Name ?? string.Empty);
        Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false);
    }

    public class CategoryService : ICategoryService
    {
        private readonly Nop.Core.Data.IRepository<Category> _categoryRepository;
        private readonly Nop.Core.Data.IRepository<ProductCategory> _productCategoryRepository;

        public CategoryService(Nop.Core.Data.IRepository<Category> categoryRepository, Nop.Core.Data.IRepository<ProductCategory> productCategoryRepository)
        {
            _categoryRepository = categoryRepository;
            _productCategoryRepository = productCategoryRepository;
        }

        public Category GetCategoryById(int categoryId) => _categoryRepository.GetById(categoryId);

        public Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false) =>
            Task.FromResult<IList<Category>>(_categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published))
                .OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList());

        public Task<IList<ProductCategory>> GetProductCategoriesByProductIdAsync(int productId, bool showHidden = false) =>
            Task.FromResult<IList<ProductCategory>>((from pc in _productCategoryRepository.Table
                                                     join c in _categoryRepository.Table on pc.CategoryId equals c.Id
                                                     where pc.ProductId == productId && !c.Deleted && (showHidden || c.Published)
                                                     orderby pc.DisplayOrder, pc.Id
                                                     select pc).ToList());
    }

    public interface IManufacturerService
    {
        Manufacturer GetManufacturerById(int manufacturerId);
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => Task.FromResult(GetManufacturerById(manufacturerId));
        Task<IPagedList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0, int pageIndex = 0,
            int pageSize = int.MaxValue, bool showHidden = false);
        Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
    }

    public class ManufacturerService : IManufacturerService
    {
        private readonly Nop.Core.Data.IRepository<Manufacturer> _manufacturerRepository;
        private readonly Nop.Core.Data.IRepository<ProductManufacturer> _productManufacturerRepository;

        public ManufacturerService(Nop.Core.Data.IRepository<Manufacturer> manufacturerRepository, Nop.Core.Data.IRepository<ProductManufacturer> productManufacturerRepository)
        {
            _manufacturerRepository = manufacturerRepository;
            _productManufacturerRepository = productManufacturerRepository;
        }

        public Manufacturer GetManufacturerById(int manufacturerId) => _manufacturerRepository.GetById(manufacturerId);

        public Task<IPagedList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0, int pageIndex = 0,
            int pageSize = int.MaxValue, bool showHidden = false) =>
            Task.FromResult<IPagedList<Manufacturer>>(new PagedList<Manufacturer>(_manufacturerRepository.Table
                .Where(m => !m.Deleted && (showHidden || m.Published) && (string.IsNullOrEmpty(manufacturerName) || m.Name.Contains(manufacturerName)))
                .OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToList(), pageIndex, pageSize));

        public Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false) =>
            Task.FromResult<IList<ProductManufacturer>>((from pm in _productManufacturerRepository.Table
                                                         join m in _manufacturerRepository.Table on pm.ManufacturerId equals m.Id
                                                         where pm.ProductId == productId && !m.Deleted && (showHidden || m.Published)
                                                         orderby pm.DisplayOrder, pm.Id
                                                         select pm).ToList());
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
        Task UpdateCustomerAsync(Customer customer);
        Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName);
        Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false);
        Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false);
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

        public Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false) =>
            Task.FromResult((from m in _mappingRepository.Table
                             join r in _roleRepository.Table on m.CustomerRoleId equals r.Id
                             where m.CustomerId == customer.Id && (showHidden || r.Active)
                             select r.Id).ToArray());

        public Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false) =>
            Task.FromResult<IList<CustomerRole>>(_roleRepository.Table.Where(r => showHidden || r.Active).OrderBy(r => r.Id).ToList());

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
        Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null,
            bool showHidden = false, DateTime? startDateUtc = null, DateTime? endDateUtc = null, bool? isActive = null);
        Task InsertDiscountAsync(Discount discount);
        Task<Discount> GetDiscountByIdAsync(int discountId);
    }

    public class DiscountService : IDiscountService
    {
        private readonly IRepository<Discount> _discountRepository;

        public DiscountService(IRepository<Discount> discountRepository) => _discountRepository = discountRepository;

        public Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null, string couponCode = null, string discountName = null,
            bool showHidden = false, DateTime? startDateUtc = null, DateTime? endDateUtc = null, bool? isActive = null)
        {
            var typeId = (int?)discountType;
            var now = DateTime.UtcNow;
            return Task.FromResult<IList<Discount>>(_discountRepository.Table
                .Where(d => typeId == null || d.DiscountTypeId == typeId).OrderBy(d => d.Id).ToList()
                .Where(d => (string.IsNullOrEmpty(couponCode) || d.CouponCode == couponCode) &&
                            (string.IsNullOrEmpty(discountName) || d.Name.Contains(discountName)) &&
                            (isActive != true || (d.StartDateUtc == null || d.StartDateUtc <= now) && (d.EndDateUtc == null || d.EndDateUtc >= now)))
                .ToList());
        }

        public Task<Discount> GetDiscountByIdAsync(int discountId) => _discountRepository.GetByIdAsync(discountId);

        public Task InsertDiscountAsync(Discount discount) => _discountRepository.InsertAsync(discount);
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
        Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true) =>
            Task.FromResult(GetPictureUrl(pictureId, targetSize, showDefaultPicture));
        Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true) =>
            Task.FromResult((picture == null ? string.Empty : GetPictureUrl(picture.Id, targetSize, showDefaultPicture), picture));
        Task<Picture> GetPictureByIdAsync(int pictureId);
        Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType, string seoFilename);
        Task DeletePictureAsync(Picture picture);
        Task<string> GetPictureSeNameAsync(string name) =>
            Task.FromResult(System.Text.RegularExpressions.Regex.Replace((name ?? "").Trim().ToLowerInvariant(), "[^a-z0-9_-]+", "-"));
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

        public Task<Picture> GetPictureByIdAsync(int pictureId) => _pictureRepository.GetByIdAsync(pictureId);

        public async Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType, string seoFilename)
        {
            var picture = new Picture { MimeType = mimeType, SeoFilename = seoFilename };
            await _pictureRepository.InsertAsync(picture);
            await EngineContext.Current.Resolve<IRepository<PictureBinary>>().InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = pictureBinary });
            return picture;
        }

        public async Task DeletePictureAsync(Picture picture)
        {
            var binaries = EngineContext.Current.Resolve<IRepository<PictureBinary>>();
            foreach (var binary in binaries.Table.Where(b => b.PictureId == picture.Id).ToList())
                await binaries.DeleteAsync(binary);
            await _pictureRepository.DeleteAsync(picture);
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
        Task<IList<StoreMapping>> GetStoreMappingsAsync<T>(T entity) where T : BaseEntity, IStoreMappingSupported => Task.FromResult(GetStoreMappings(entity));
        Task InsertStoreMappingAsync<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported
        {
            InsertStoreMapping(entity, storeId);
            return Task.CompletedTask;
        }
        Task DeleteStoreMappingAsync(StoreMapping storeMapping)
        {
            DeleteStoreMapping(storeMapping);
            return Task.CompletedTask;
        }
        Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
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

        /// <summary>Keeps the entities open to all stores, or mapped to the store.</summary>
        public Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported
        {
            var name = typeof(TEntity).Name;
            return Task.FromResult(storeId == 0 ? query : query.Where(e => !e.LimitedToStores ||
                _storeMappingRepository.Table.Any(sm => sm.EntityName == name && sm.EntityId == e.Id && sm.StoreId == storeId)));
        }
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TEntity, TPropType>(int entityId, string key, int storeId = 0, TPropType defaultValue = default);
        Task SaveAttributeAsync<TEntity, TPropType>(int entityId, string key, TPropType value, int storeId = 0);
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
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

        public Task SaveAttributeAsync<TEntity, TPropType>(int entityId, string key, TPropType value, int storeId = 0) =>
            SaveAttributeAsync(typeof(TEntity).Name, entityId, key, value, storeId);

        public Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0) =>
            SaveAttributeAsync(entity.GetType().Name, entity.Id, key, value, storeId);

        private async Task SaveAttributeAsync<TPropType>(string keyGroup, int entityId, string key, TPropType value, int storeId)
        {
            var text = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            var attribute = _attributeRepository.Table.FirstOrDefault(a => a.EntityId == entityId && a.KeyGroup == keyGroup && a.Key == key && a.StoreId == storeId);
            if (attribute == null)
                await _attributeRepository.InsertAsync(new GenericAttribute { EntityId = entityId, KeyGroup = keyGroup, Key = key, Value = text, StoreId = storeId });
            else
            {
                attribute.Value = text;
                await _attributeRepository.UpdateAsync(attribute);
            }
        }
    }
}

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
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Product GetProductById(int productId) => GetProductByIdAsync(productId).GetAwaiter().GetResult();
        IList<Product> GetAllProductsDisplayedOnHomepage();
        IPagedList<Product> SearchProducts(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            int manufacturerId = 0, int storeId = 0, int vendorId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false);
        bool ProductIsAvailable(Product product) => product.Published && !product.Deleted;
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository)
        {
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _productManufacturerRepository = productManufacturerRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        public IList<Product> GetAllProductsDisplayedOnHomepage() =>
            _productRepository.Table.Where(p => p.Published && !p.Deleted && p.ShowOnHomepage).OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList();

        /// <summary>Products by category, manufacturer, vendor, type and name; the stand-in has one store.</summary>
        public IPagedList<Product> SearchProducts(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            int manufacturerId = 0, int storeId = 0, int vendorId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false)
        {
            var query = _productRepository.Table.Where(p => !p.Deleted && (showHidden || p.Published));
            var categories = categoryIds?.Where(id => id > 0).ToList() ?? new List<int>();
            if (categories.Any())
                query = query.Where(p => _productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && categories.Contains(pc.CategoryId)));
            if (manufacturerId > 0)
                query = query.Where(p => _productManufacturerRepository.Table.Any(pm => pm.ProductId == p.Id && pm.ManufacturerId == manufacturerId));
            if (vendorId > 0)
                query = query.Where(p => p.VendorId == vendorId);
            if (productType.HasValue)
                query = query.Where(p => p.ProductTypeId == (int)productType.Value);
            if (!string.IsNullOrWhiteSpace(keywords))
                query = query.Where(p => p.Name.Contains(keywords));
            return new PagedList<Product>(query.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id), pageIndex, pageSize);
        }
    }

    public interface ICategoryService
    {
        Category GetCategoryById(int categoryId);
        IList<Category> GetAllCategories(int storeId = 0, bool showHidden = false, bool loadCacheableCopy = true);
        string GetFormattedBreadCrumb(Category category) => category?.Name ?? string.Empty;
    }

    public class CategoryService : ICategoryService
    {
        private readonly Nop.Core.Data.IRepository<Category> _categoryRepository;

        public CategoryService(Nop.Core.Data.IRepository<Category> categoryRepository) => _categoryRepository = categoryRepository;

        public Category GetCategoryById(int categoryId) => _categoryRepository.GetById(categoryId);

        public IList<Category> GetAllCategories(int storeId = 0, bool showHidden = false, bool loadCacheableCopy = true) =>
            _categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published)).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList();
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
            new PagedList<Manufacturer>(_manufacturerRepository.Table.Where(m => !m.Deleted && (showHidden || m.Published)).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id), pageIndex, pageSize);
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
        IList<CustomerRole> GetCustomerRoles(Customer customer);
        IList<CustomerRole> GetAllCustomerRoles(bool showHidden = false);
        Customer GetCustomerById(int customerId);
        string FormatUsername(Customer customer);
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

        public Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName) =>
            Task.FromResult((from m in _mappingRepository.Table
                             join r in _roleRepository.Table on m.CustomerRoleId equals r.Id
                             where m.CustomerId == customer.Id && r.Active && r.SystemName == customerRoleSystemName
                             select r).Any());

        public IList<CustomerRole> GetCustomerRoles(Customer customer) =>
            (from m in _mappingRepository.Table
             join r in _roleRepository.Table on m.CustomerRoleId equals r.Id
             where m.CustomerId == customer.Id && r.Active
             select r).ToList();

        public IList<CustomerRole> GetAllCustomerRoles(bool showHidden = false) =>
            _roleRepository.Table.Where(r => showHidden || r.Active).OrderBy(r => r.Name).ToList();

        public Customer GetCustomerById(int customerId) => _customerRepository.GetByIdAsync(customerId).Result;

        public string FormatUsername(Customer customer) => customer.Email;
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
        string GetPictureUrl(Picture picture, int targetSize = 0, bool showDefaultPicture = true, string storeLocation = null,
            PictureType defaultPictureType = PictureType.Entity) => picture == null ? string.Empty : GetPictureUrl(picture.Id, targetSize, showDefaultPicture);
        string GetPictureUrl(int pictureId, int targetSize, bool showDefaultPicture, string storeLocation = null,
            PictureType defaultPictureType = PictureType.Entity) => GetPictureUrl(pictureId, targetSize, showDefaultPicture);
        Picture GetPictureById(int pictureId);
        string GetPictureSeName(string name) => Nop.Services.Seo.UrlRecordService.GetSeName(name);
        Picture InsertPicture(byte[] pictureBinary, string mimeType, string seoFilename);
        Picture SetSeoFilename(int pictureId, string seoFilename);
        void DeletePicture(Picture picture);
        Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true) =>
            Task.FromResult(GetPictureUrl(pictureId, targetSize, showDefaultPicture));
    }

    /// <summary>Pictures are served whole from /images/{id}; the size asked for is not applied.</summary>
    public class PictureService : IPictureService
    {
        private readonly IRepository<Picture> _pictureRepository;
        private readonly IRepository<ProductPicture> _productPictureRepository;
        private readonly IRepository<PictureBinary> _pictureBinaryRepository;
        private readonly IWebHelper _webHelper;

        public PictureService(IRepository<Picture> pictureRepository, IRepository<ProductPicture> productPictureRepository, IWebHelper webHelper,
            IRepository<PictureBinary> pictureBinaryRepository)
        {
            _pictureBinaryRepository = pictureBinaryRepository;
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

        public Picture InsertPicture(byte[] pictureBinary, string mimeType, string seoFilename)
        {
            var picture = new Picture { MimeType = mimeType, SeoFilename = seoFilename };
            _pictureRepository.InsertAsync(picture).GetAwaiter().GetResult();
            _pictureBinaryRepository.InsertAsync(new PictureBinary { PictureId = picture.Id, BinaryData = pictureBinary }).GetAwaiter().GetResult();
            return picture;
        }

        public Picture SetSeoFilename(int pictureId, string seoFilename)
        {
            var picture = GetPictureById(pictureId);
            if (picture != null)
            {
                picture.SeoFilename = seoFilename;
                _pictureRepository.UpdateAsync(picture).GetAwaiter().GetResult();
            }
            return picture;
        }

        public void DeletePicture(Picture picture)
        {
            foreach (var binary in _pictureBinaryRepository.Table.Where(b => b.PictureId == picture.Id).ToList())
                _pictureBinaryRepository.DeleteAsync(binary).GetAwaiter().GetResult();
            _pictureRepository.DeleteAsync(picture).GetAwaiter().GetResult();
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
        string GetSeName<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity;
        string GetActiveSlug(int entityId, string entityName, int languageId);
        UrlRecord GetBySlug(string slug);
        string ValidateSeName<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity;
        void SaveSlug<T>(T entity, string slug, int languageId) where T : BaseEntity;
    }

    public class UrlRecordService : IUrlRecordService
    {
        private readonly IRepository<UrlRecord> _urlRecordRepository;

        public UrlRecordService(IRepository<UrlRecord> urlRecordRepository) => _urlRecordRepository = urlRecordRepository;

        /// <summary>Lower-case letters, digits and dashes of the name.</summary>
        public static string GetSeName(string name)
        {
            var text = System.Text.RegularExpressions.Regex.Replace((name ?? string.Empty).Trim().ToLowerInvariant(), @"[^\p{L}\p{Nd}]+", "-");
            return text.Trim('-');
        }

        public string GetActiveSlug(int entityId, string entityName, int languageId) =>
            _urlRecordRepository.Table.Where(u => u.EntityId == entityId && u.EntityName == entityName && u.LanguageId == languageId && u.IsActive)
                .OrderByDescending(u => u.Id).Select(u => u.Slug).FirstOrDefault() ?? string.Empty;

        public string GetSeName<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity
        {
            var slug = languageId > 0 ? GetActiveSlug(entity.Id, typeof(T).Name, languageId.Value) : string.Empty;
            return string.IsNullOrEmpty(slug) && returnDefaultValue ? GetActiveSlug(entity.Id, typeof(T).Name, 0) : slug;
        }

        public UrlRecord GetBySlug(string slug) =>
            _urlRecordRepository.Table.Where(u => u.Slug == slug).OrderByDescending(u => u.IsActive).ThenBy(u => u.Id).FirstOrDefault();

        /// <summary>The slug asked for (else the name's) made unique among the other entities' slugs.</summary>
        public string ValidateSeName<T>(T entity, string seName, string name, bool ensureNotEmpty) where T : BaseEntity
        {
            seName = GetSeName(string.IsNullOrWhiteSpace(seName) ? name : seName);
            if (string.IsNullOrEmpty(seName) && ensureNotEmpty)
                seName = entity.Id.ToString();
            if (string.IsNullOrEmpty(seName))
                return seName;
            var entityName = typeof(T).Name;
            var candidate = seName;
            for (var i = 2; _urlRecordRepository.Table.Any(u => u.Slug == candidate && !(u.EntityId == entity.Id && u.EntityName == entityName)); i++)
                candidate = $"{seName}-{i}";
            return candidate;
        }

        /// <summary>Makes the slug the entity's active one in the language.</summary>
        public void SaveSlug<T>(T entity, string slug, int languageId) where T : BaseEntity
        {
            var entityName = typeof(T).Name;
            var records = _urlRecordRepository.Table.Where(u => u.EntityId == entity.Id && u.EntityName == entityName && u.LanguageId == languageId).ToList();
            foreach (var record in records.Where(r => r.IsActive && r.Slug != slug))
            {
                record.IsActive = false;
                _urlRecordRepository.UpdateAsync(record).GetAwaiter().GetResult();
            }
            if (string.IsNullOrWhiteSpace(slug))
                return;
            var existing = records.FirstOrDefault(r => r.Slug.Equals(slug, StringComparison.InvariantCultureIgnoreCase));
            if (existing == null)
                _urlRecordRepository.InsertAsync(new UrlRecord { EntityId = entity.Id, EntityName = entityName, Slug = slug, LanguageId = languageId, IsActive = true }).GetAwaiter().GetResult();
            else if (!existing.IsActive)
            {
                existing.IsActive = true;
                _urlRecordRepository.UpdateAsync(existing).GetAwaiter().GetResult();
            }
        }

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
        Store GetStoreById(int storeId) => GetAllStores().FirstOrDefault(s => s.Id == storeId);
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
        bool Authorize<T>(T entity) where T : BaseEntity, IStoreMappingSupported;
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

        /// <summary>The stand-in has one store: an entity limited to stores must be mapped to it.</summary>
        public bool Authorize<T>(T entity) where T : BaseEntity, IStoreMappingSupported =>
            entity != null && (!entity.LimitedToStores || GetStoreMappings(entity).Any());
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TEntity, TPropType>(int entityId, string key, int storeId = 0, TPropType defaultValue = default);
        Task SaveAttributeAsync<TEntity, TPropType>(int entityId, string key, TPropType value, int storeId = 0);
        TPropType GetAttribute<TPropType>(BaseEntity entity, string key, int storeId = 0);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly IRepository<GenericAttribute> _attributeRepository;

        public GenericAttributeService(IRepository<GenericAttribute> attributeRepository) => _attributeRepository = attributeRepository;

        public TPropType GetAttribute<TPropType>(BaseEntity entity, string key, int storeId = 0)
        {
            var group = entity.GetType().Name;
            var attribute = _attributeRepository.Table.FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == group && a.Key == key && a.StoreId == storeId);
            return attribute == null
                ? default
                : (TPropType)System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value);
        }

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

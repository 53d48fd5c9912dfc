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
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
        Product GetProductById(int productId);
        /// <summary>
        /// Availability here means published and not deleted, whereas nopCommerce's
        /// ProductIsAvailable checks the product's available start and end dates.
        /// </summary>
        bool ProductIsAvailable(Product product) => product.Published && !product.Deleted;
        Product GetProductBySku(string sku);
        void UpdateProduct(Product product);
        int GetTotalStockQuantity(Product product);

        /// <summary>Products not deleted, published unless showHidden; 0 (or a category list of 0 only) means no filter.</summary>
        IPagedList<Product> SearchProducts(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            int manufacturerId = 0, int storeId = 0, int vendorId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false);

        void InsertTierPrice(TierPrice tierPrice);
        void UpdateTierPrice(TierPrice tierPrice);
        void DeleteTierPrice(TierPrice tierPrice);
        Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync();
        IList<Product> GetAllProductsDisplayedOnHomepage() => GetAllProductsDisplayedOnHomepageAsync().Result;
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false);
        Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store);
        Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0);
        /// <summary>
        /// Only the first manufacturer id is applied and any further ids are dropped, e.g. {3, 7}
        /// filters by manufacturer 3 alone. An empty or null list gives 0, which means no
        /// manufacturer filter.
        /// </summary>
        Task<IPagedList<Product>> SearchProductsAsync(int pageIndex, int pageSize, IList<int> categoryIds, IList<int> manufacturerIds, int storeId = 0, int vendorId = 0) =>
            Task.FromResult(SearchProducts(pageIndex, pageSize, categoryIds, manufacturerIds?.FirstOrDefault() ?? 0, storeId, vendorId));
        Task<IList<DiscountProductMapping>> GetAllDiscountsAppliedToProductAsync(int productId);
        Task<IList<Product>> GetProductsByIdsAsync(int[] productIds) =>
            Task.FromResult<IList<Product>>(Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Product>>().Table
                .Where(p => productIds.Contains(p.Id) && !p.Deleted).ToList());
        Task<IPagedList<ProductReview>> GetAllProductReviewsAsync(int customerId = 0, bool? approved = null, int productId = 0, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<ProductReview>>(new PagedList<ProductReview>(Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<ProductReview>>().Table
                .Where(r => (customerId == 0 || r.CustomerId == customerId) && (approved == null || r.IsApproved == approved) && (productId == 0 || r.ProductId == productId))
                .OrderBy(r => r.Id).ToList(), pageIndex, pageSize));
    }

    public class ProductService : IProductService
    {
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
        private readonly IRepository<StoreMapping> _storeMappingRepository;
        private readonly IRepository<TierPrice> _tierPriceRepository;
        private readonly IRepository<DiscountProductMapping> _discountMappingRepository;

        public ProductService(IRepository<Product> productRepository, IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository, IRepository<StoreMapping> storeMappingRepository,
            IRepository<TierPrice> tierPriceRepository, IRepository<DiscountProductMapping> discountMappingRepository)
        {
            _discountMappingRepository = discountMappingRepository;
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _productManufacturerRepository = productManufacturerRepository;
            _storeMappingRepository = storeMappingRepository;
            _tierPriceRepository = tierPriceRepository;
        }

        public Task<Product> GetProductByIdAsync(int productId) => _productRepository.GetByIdAsync(productId);

        public Task<IList<Product>> GetProductsByIdsAsync(int[] productIds)
        {
            var products = _productRepository.Table.Where(p => productIds.Contains(p.Id) && !p.Deleted).ToList();
            return Task.FromResult<IList<Product>>(productIds.Select(id => products.FirstOrDefault(p => p.Id == id)).Where(p => p != null).ToList());
        }

        public Task<IList<DiscountProductMapping>> GetAllDiscountsAppliedToProductAsync(int productId) =>
            Task.FromResult<IList<DiscountProductMapping>>(_discountMappingRepository.Table.Where(m => m.EntityId == productId).ToList());

        public Product GetProductById(int productId) => GetProductByIdAsync(productId).Result;

        public Product GetProductBySku(string sku) =>
            string.IsNullOrWhiteSpace(sku) ? null : _productRepository.Table.OrderBy(p => p.Id).FirstOrDefault(p => !p.Deleted && p.Sku == sku.Trim());

        public void UpdateProduct(Product product) => _productRepository.UpdateAsync(product).GetAwaiter().GetResult();

        public int GetTotalStockQuantity(Product product) => product.StockQuantity;

        public IPagedList<Product> SearchProducts(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null,
            int manufacturerId = 0, int storeId = 0, int vendorId = 0, ProductType? productType = null, string keywords = null, bool showHidden = false)
        {
            var categories = categoryIds?.Where(id => id > 0).ToList() ?? new List<int>();
            var typeId = (int?)productType;
            // Keywords match only a substring of the product name, whereas nopCommerce's search
            // also looks at SKUs and, when asked, descriptions.
            var products = _productRepository.Table.Where(p => !p.Deleted && (showHidden || p.Published) &&
                (vendorId == 0 || p.VendorId == vendorId) && (typeId == null || p.ProductTypeId == typeId) &&
                (string.IsNullOrEmpty(keywords) || p.Name.Contains(keywords)) &&
                (categories.Count == 0 || _productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id && categories.Contains(pc.CategoryId))) &&
                (manufacturerId == 0 || _productManufacturerRepository.Table.Any(pm => pm.ProductId == p.Id && pm.ManufacturerId == manufacturerId)) &&
                (storeId == 0 || !p.LimitedToStores || _storeMappingRepository.Table.Any(sm => sm.EntityName == "Product" && sm.EntityId == p.Id && sm.StoreId == storeId)));
            return new PagedList<Product>(products.OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList(), pageIndex, pageSize);
        }

        public void InsertTierPrice(TierPrice tierPrice) => _tierPriceRepository.InsertAsync(tierPrice).GetAwaiter().GetResult();

        public void UpdateTierPrice(TierPrice tierPrice) => _tierPriceRepository.UpdateAsync(tierPrice).GetAwaiter().GetResult();

        public void DeleteTierPrice(TierPrice tierPrice) => _tierPriceRepository.DeleteAsync(tierPrice).GetAwaiter().GetResult();

        public Task<IList<Product>> GetAllProductsDisplayedOnHomepageAsync() =>
            Task.FromResult<IList<Product>>(_productRepository.Table.Where(p => p.Published && !p.Deleted && p.ShowOnHomepage)
                .OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList());

        public Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false) =>
            Task.FromResult<IPagedList<Product>>(new PagedList<Product>(_productRepository.Table.Where(p => !p.Deleted && (showHidden || p.Published))
                .OrderBy(p => p.DisplayOrder).ThenBy(p => p.Id).ToList(), pageIndex, pageSize));

        /// <summary>
        /// The customer is not used, so tier prices limited to a customer role or outside their
        /// dates are still returned, whereas nopCommerce filters them by role and date too. A
        /// product without HasTierPrices gives an empty list without a query.
        /// </summary>
        public Task<IList<TierPrice>> GetTierPricesAsync(Product product, Customer customer, Store store) =>
            Task.FromResult<IList<TierPrice>>(!product.HasTierPrices ? new List<TierPrice>() : _tierPriceRepository.Table
                .Where(tp => tp.ProductId == product.Id && (tp.StoreId == 0 || tp.StoreId == store.Id)).OrderBy(tp => tp.Quantity).ToList());

        /// <summary>
        /// useReservedQuantity and warehouseId are ignored and the product's own StockQuantity is
        /// returned, whereas nopCommerce sums warehouse inventory for a product using multiple
        /// warehouses.
        /// </summary>
        public Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0) =>
            Task.FromResult(product.StockQuantity);
    }

    public interface IProductAttributeService
    {
        IList<ProductAttributeMapping> GetProductAttributeMappingsByProductId(int productId);
        void UpdateProductAttributeValue(ProductAttributeValue productAttributeValue);
        IList<ProductAttributeCombination> GetAllProductAttributeCombinations(int productId);
        ProductAttributeCombination GetProductAttributeCombinationBySku(string sku);
        void UpdateProductAttributeCombination(ProductAttributeCombination combination);
        Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId);
        Task<IList<ProductAttributeMapping>> GetProductAttributeMappingsByProductIdAsync(int productId) =>
            Task.FromResult(GetProductAttributeMappingsByProductId(productId));
        Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId);
        Task<IList<ProductAttributeValuePicture>> GetProductAttributeValuePicturesAsync(int valueId);
        Task<IList<ProductAttributeCombination>> GetAllProductAttributeCombinationsAsync(int productId) =>
            Task.FromResult(GetAllProductAttributeCombinations(productId));
    }

    public class ProductAttributeService : IProductAttributeService
    {
        private readonly Nop.Core.Data.IRepository<ProductAttributeMapping> _mappingRepository;
        private readonly Nop.Core.Data.IRepository<ProductAttributeValue> _valueRepository;
        private readonly Nop.Core.Data.IRepository<ProductAttributeCombination> _combinationRepository;
        private readonly Nop.Core.Data.IRepository<ProductAttribute> _attributeRepository;
        private readonly Nop.Core.Data.IRepository<ProductAttributeValuePicture> _valuePictureRepository;

        public ProductAttributeService(Nop.Core.Data.IRepository<ProductAttributeMapping> mappingRepository,
            Nop.Core.Data.IRepository<ProductAttributeValue> valueRepository, Nop.Core.Data.IRepository<ProductAttributeCombination> combinationRepository,
            Nop.Core.Data.IRepository<ProductAttribute> attributeRepository, Nop.Core.Data.IRepository<ProductAttributeValuePicture> valuePictureRepository)
        {
            _mappingRepository = mappingRepository;
            _valueRepository = valueRepository;
            _combinationRepository = combinationRepository;
            _attributeRepository = attributeRepository;
            _valuePictureRepository = valuePictureRepository;
        }

        public Task<ProductAttribute> GetProductAttributeByIdAsync(int productAttributeId) => Task.FromResult(_attributeRepository.GetById(productAttributeId));

        public Task<IList<ProductAttributeValue>> GetProductAttributeValuesAsync(int productAttributeMappingId) =>
            Task.FromResult<IList<ProductAttributeValue>>(_valueRepository.Table.Where(v => v.ProductAttributeMappingId == productAttributeMappingId)
                .OrderBy(v => v.DisplayOrder).ThenBy(v => v.Id).ToList());

        public Task<IList<ProductAttributeValuePicture>> GetProductAttributeValuePicturesAsync(int valueId) =>
            Task.FromResult<IList<ProductAttributeValuePicture>>(_valuePictureRepository.Table.Where(p => p.ProductAttributeValueId == valueId).ToList());

        public IList<ProductAttributeMapping> GetProductAttributeMappingsByProductId(int productId) =>
            _mappingRepository.Table.Where(m => m.ProductId == productId).OrderBy(m => m.Id).ToList();

        public void UpdateProductAttributeValue(ProductAttributeValue productAttributeValue) => _valueRepository.Update(productAttributeValue);

        public IList<ProductAttributeCombination> GetAllProductAttributeCombinations(int productId) =>
            _combinationRepository.Table.Where(c => c.ProductId == productId).OrderBy(c => c.Id).ToList();

        public ProductAttributeCombination GetProductAttributeCombinationBySku(string sku) =>
            string.IsNullOrWhiteSpace(sku) ? null : _combinationRepository.Table.OrderBy(c => c.Id).FirstOrDefault(c => c.Sku == sku.Trim());

        public void UpdateProductAttributeCombination(ProductAttributeCombination combination) => _combinationRepository.Update(combination);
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

    public interface ISpecificationAttributeService
    {
        IList<SpecificationAttribute> GetSpecificationAttributes();
        IPagedList<SpecificationAttribute> GetSpecificationAttributes(int pageIndex, int pageSize) =>
            new PagedList<SpecificationAttribute>(GetSpecificationAttributes(), pageIndex, pageSize);
        SpecificationAttributeOption GetSpecificationAttributeOptionById(int specificationAttributeOptionId) =>
            GetSpecificationAttributeOptionByIdAsync(specificationAttributeOptionId).Result;
        IList<SpecificationAttributeOption> GetSpecificationAttributeOptionsBySpecificationAttribute(int specificationAttributeId);
        Task<IList<SpecificationAttribute>> GetSpecificationAttributesAsync() => Task.FromResult(GetSpecificationAttributes());
        Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId);
        Task<IList<SpecificationAttributeOption>> GetSpecificationAttributeOptionsBySpecificationAttributeAsync(int specificationAttributeId) =>
            Task.FromResult(GetSpecificationAttributeOptionsBySpecificationAttribute(specificationAttributeId));
        Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0);
        Task<IPagedList<SpecificationAttribute>> GetSpecificationAttributesAsync(int pageIndex, int pageSize) =>
            Task.FromResult(GetSpecificationAttributes(pageIndex, pageSize));
        /// <summary>
        /// allowFiltering, showOnProductPage and specificationAttributeGroupId are ignored; only
        /// the product id and a non-zero option id narrow the list.
        /// </summary>
        async Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId, int specificationAttributeOptionId,
            bool? allowFiltering, bool? showOnProductPage, int? specificationAttributeGroupId) =>
            (await GetProductSpecificationAttributesAsync(productId))
            .Where(a => specificationAttributeOptionId == 0 || a.SpecificationAttributeOptionId == specificationAttributeOptionId).ToList();
        Task<IPagedList<SpecificationAttribute>> GetAllSpecificationAttributesAsync(int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult(GetSpecificationAttributes(pageIndex, pageSize));
        Task<SpecificationAttribute> GetSpecificationAttributeByIdAsync(int specificationAttributeId) =>
            Task.FromResult(GetSpecificationAttributes().FirstOrDefault(a => a.Id == specificationAttributeId));
    }

    public class SpecificationAttributeService : ISpecificationAttributeService
    {
        private readonly Nop.Core.Data.IRepository<SpecificationAttribute> _attributeRepository;
        private readonly Nop.Core.Data.IRepository<SpecificationAttributeOption> _optionRepository;
        private readonly Nop.Core.Data.IRepository<ProductSpecificationAttribute> _productAttributeRepository;

        public SpecificationAttributeService(Nop.Core.Data.IRepository<SpecificationAttribute> attributeRepository,
            Nop.Core.Data.IRepository<SpecificationAttributeOption> optionRepository,
            Nop.Core.Data.IRepository<ProductSpecificationAttribute> productAttributeRepository)
        {
            _attributeRepository = attributeRepository;
            _optionRepository = optionRepository;
            _productAttributeRepository = productAttributeRepository;
        }

        public Task<SpecificationAttributeOption> GetSpecificationAttributeOptionByIdAsync(int specificationAttributeOptionId) =>
            Task.FromResult(_optionRepository.GetById(specificationAttributeOptionId));

        public Task<IList<ProductSpecificationAttribute>> GetProductSpecificationAttributesAsync(int productId = 0) =>
            Task.FromResult<IList<ProductSpecificationAttribute>>(_productAttributeRepository.Table.Where(a => productId == 0 || a.ProductId == productId).ToList());

        public IList<SpecificationAttribute> GetSpecificationAttributes() =>
            _attributeRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList();

        public IList<SpecificationAttributeOption> GetSpecificationAttributeOptionsBySpecificationAttribute(int specificationAttributeId) =>
            _optionRepository.Table.Where(o => o.SpecificationAttributeId == specificationAttributeId).OrderBy(o => o.DisplayOrder).ThenBy(o => o.Id).ToList();
    }

    public interface ICategoryService
    {
        Category GetCategoryById(int categoryId);
        IList<Category> GetAllCategories(bool showHidden = false);
        IList<Category> GetAllCategories(int storeId, bool showHidden = false, bool loadCacheableCopy = true) => GetAllCategoriesAsync(storeId, showHidden).Result;
        IList<Category> GetAllCategoriesByParentCategoryId(int parentCategoryId, bool showHidden = false);

        /// <summary>The category's path from the top, names joined by the separator.</summary>
        string GetFormattedBreadCrumb(Category category, string separator = ">>");
        Task<Category> GetCategoryByIdAsync(int categoryId) => Task.FromResult(GetCategoryById(categoryId));
        Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false);
        Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0);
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

        public IList<Category> GetAllCategories(bool showHidden = false) =>
            _categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published)).OrderBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList();

        public IList<Category> GetAllCategoriesByParentCategoryId(int parentCategoryId, bool showHidden = false) =>
            GetAllCategories(showHidden).Where(c => c.ParentCategoryId == parentCategoryId).ToList();

        public string GetFormattedBreadCrumb(Category category, string separator = ">>")
        {
            var names = new List<string>();
            for (var c = category; c != null && names.Count < 100; c = c.ParentCategoryId > 0 ? GetCategoryById(c.ParentCategoryId) : null)
                names.Insert(0, c.Name);
            return string.Join($" {separator} ", names);
        }
        /// <summary>
        /// storeId is ignored, so no store mapping is applied, unlike nopCommerce. Categories come
        /// sorted by parent id, then display order, then id.
        /// </summary>
        public Task<IList<Category>> GetAllCategoriesAsync(int storeId = 0, bool showHidden = false) =>
            Task.FromResult<IList<Category>>(_categoryRepository.Table.Where(c => !c.Deleted && (showHidden || c.Published))
                .OrderBy(c => c.ParentCategoryId).ThenBy(c => c.DisplayOrder).ThenBy(c => c.Id).ToList());

        /// <summary>
        /// languageId is ignored, so names are never localized as nopCommerce does. A parent not
        /// found in allCategories is read from the repository, and the seen set ends the walk if a
        /// parent chain leads back to a category already visited.
        /// </summary>
        public Task<string> GetFormattedBreadCrumbAsync(Category category, IList<Category> allCategories = null, string separator = ">>", int languageId = 0)
        {
            var names = new List<string>();
            var seen = new HashSet<int>();
            while (category != null && seen.Add(category.Id))
            {
                names.Insert(0, category.Name);
                var parentId = category.ParentCategoryId;
                category = allCategories?.FirstOrDefault(c => c.Id == parentId) ?? (parentId == 0 ? null : GetCategoryById(parentId));
            }
            return Task.FromResult(string.Join($" {separator} ", names));
        }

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
        IList<Manufacturer> GetAllManufacturers(bool showHidden = false);
        IPagedList<Manufacturer> GetAllManufacturers(string manufacturerName = "", int storeId = 0, int pageIndex = 0, int pageSize = int.MaxValue, bool showHidden = false) =>
            new PagedList<Manufacturer>(GetAllManufacturersAsync(manufacturerName, storeId, showHidden).Result, pageIndex, pageSize);
        Task<Manufacturer> GetManufacturerByIdAsync(int manufacturerId) => Task.FromResult(GetManufacturerById(manufacturerId));
        Task<IList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0, bool showHidden = false);
        Task<IList<ProductManufacturer>> GetProductManufacturersByProductIdAsync(int productId, bool showHidden = false);
        Task<IPagedList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName, int storeId, int pageIndex, int pageSize, bool showHidden) =>
            Task.FromResult(GetAllManufacturers(manufacturerName, storeId, pageIndex, pageSize, showHidden));
    }

    public class ManufacturerService : IManufacturerService
    {
        private readonly Nop.Core.Data.IRepository<Manufacturer> _manufacturerRepository;
        private readonly Nop.Core.Data.IRepository<ProductManufacturer> _productManufacturerRepository;

        public ManufacturerService(Nop.Core.Data.IRepository<Manufacturer> manufacturerRepository,
            Nop.Core.Data.IRepository<ProductManufacturer> productManufacturerRepository)
        {
            _manufacturerRepository = manufacturerRepository;
            _productManufacturerRepository = productManufacturerRepository;
        }

        public Manufacturer GetManufacturerById(int manufacturerId) => _manufacturerRepository.GetById(manufacturerId);

        public IList<Manufacturer> GetAllManufacturers(bool showHidden = false) =>
            _manufacturerRepository.Table.Where(m => !m.Deleted && (showHidden || m.Published)).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToList();
        /// <summary>
        /// storeId is ignored here, unlike nopCommerce, which applies store mapping; the name
        /// filter is a plain substring match.
        /// </summary>
        public Task<IList<Manufacturer>> GetAllManufacturersAsync(string manufacturerName = "", int storeId = 0, bool showHidden = false) =>
            Task.FromResult<IList<Manufacturer>>(_manufacturerRepository.Table.Where(m => !m.Deleted && (showHidden || m.Published) &&
                (string.IsNullOrEmpty(manufacturerName) || m.Name.Contains(manufacturerName))).OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id).ToList());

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
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, bool showTax) =>
            FormatPriceAsync(price, showCurrency, string.Empty, 0, showTax);
        Task<string> FormatPriceAsync(decimal price) => FormatPriceAsync(price, true, (Currency)null);
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency) =>
            FormatPriceAsync(price, showCurrency, targetCurrency, 0, false);
        /// <summary>
        /// With no target currency, the currency of lowest DisplayOrder is used, whereas
        /// nopCommerce takes the customer's working currency.
        /// </summary>
        Task<string> FormatPriceAsync(decimal price, bool showCurrency, Currency targetCurrency, int languageId, bool priceIncludesTax) =>
            FormatPriceAsync(price, showCurrency, targetCurrency?.CurrencyCode ?? Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Currency>>().Table
                .OrderBy(c => c.DisplayOrder).Select(c => c.CurrencyCode).FirstOrDefault(), languageId, priceIncludesTax);
    }

    public class PriceFormatter : IPriceFormatter
    {
        private readonly IRepository<Currency> _currencyRepository;

        public PriceFormatter(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

        /// <summary>
        /// languageId and priceIncludesTax are not used, so no tax suffix is appended and a
        /// currency's custom formatting has no effect, unlike nopCommerce. A currency with a
        /// display locale is formatted with that culture's currency format. Otherwise 1234.5 with
        /// code USD gives 1,234.50 (USD) when showCurrency is set, and an unknown code is treated
        /// like a currency without a locale.
        /// </summary>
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
        Task<IPagedList<Order>> SearchOrdersAsync(int storeId, int customerId, DateTime? createdFromUtc, DateTime? createdToUtc, int pageIndex = 0, int pageSize = int.MaxValue) =>
            Task.FromResult<IPagedList<Order>>(new PagedList<Order>(Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Order>>().Table
                .Where(o => !o.Deleted && (storeId == 0 || o.StoreId == storeId) && (customerId == 0 || o.CustomerId == customerId) &&
                            (createdFromUtc == null || o.CreatedOnUtc >= createdFromUtc) && (createdToUtc == null || o.CreatedOnUtc <= createdToUtc))
                .OrderByDescending(o => o.CreatedOnUtc).ThenByDescending(o => o.Id).ToList(), pageIndex, pageSize));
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
        Task<int> GetRewardPointsBalanceAsync(int customerId, int storeId) =>
            Task.FromResult(Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<RewardPointsHistory>>().Table
                .Where(h => h.CustomerId == customerId && (storeId == 0 || h.StoreId == storeId)).Sum(h => (int?)h.Points) ?? 0);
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
        IList<CustomerRole> GetAllCustomerRoles(bool showHidden = false);
        CustomerRole GetCustomerRoleBySystemName(string systemName);
        Task<Customer> GetCustomerByIdAsync(int customerId);
        Task<bool> IsRegisteredAsync(Customer customer) => IsInCustomerRoleAsync(customer, NopCustomerDefaults.RegisteredRoleName);
        Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false);
        Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false) => Task.FromResult(GetAllCustomerRoles(showHidden));
        Customer GetCustomerById(int customerId) => GetCustomerByIdAsync(customerId).Result;
        /// <summary>
        /// This always gives the e-mail, whereas nopCommerce returns the username instead when
        /// usernames are enabled.
        /// </summary>
        string FormatUsername(Customer customer) => customer.Email;
        Task<Customer> GetCustomerByEmailAsync(string email) =>
            Task.FromResult(string.IsNullOrWhiteSpace(email) ? null : Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Customer>>().Table
                .Where(c => c.Email == email.Trim()).OrderBy(c => c.Id).FirstOrDefault());
        Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName) => Task.FromResult(GetCustomerRoleBySystemName(systemName));
        Task<IPagedList<Customer>> GetAllCustomersAsync(int[] customerRoleIds = null, int dayOfBirth = 0, int monthOfBirth = 0, int pageIndex = 0, int pageSize = int.MaxValue)
        {
            var mappings = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<CustomerCustomerRoleMapping>>().Table;
            var customers = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Customer>>().Table.Where(c => !c.Deleted);
            if (customerRoleIds?.Length > 0)
                customers = customers.Where(c => mappings.Any(m => m.CustomerId == c.Id && customerRoleIds.Contains(m.CustomerRoleId)));
            var list = customers.OrderBy(c => c.Id).ToList()
                .Where(c => (dayOfBirth == 0 || c.DateOfBirth?.Day == dayOfBirth) && (monthOfBirth == 0 || c.DateOfBirth?.Month == monthOfBirth)).ToList();
            return Task.FromResult<IPagedList<Customer>>(new PagedList<Customer>(list, pageIndex, pageSize));
        }
        Task<Address> GetCustomerBillingAddressAsync(Customer customer) =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Address>>().GetByIdAsync(customer.BillingAddressId);
        Task<Address> GetCustomerShippingAddressAsync(Customer customer) =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Address>>().GetByIdAsync(customer.ShippingAddressId);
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

        public Task<int[]> GetCustomerRoleIdsAsync(Customer customer, bool showHidden = false) =>
            Task.FromResult((from m in _mappingRepository.Table
                             join r in _roleRepository.Table on m.CustomerRoleId equals r.Id
                             where m.CustomerId == customer.Id && (showHidden || r.Active)
                             select r.Id).ToArray());

        public Task<bool> IsInCustomerRoleAsync(Customer customer, string customerRoleSystemName) =>
            Task.FromResult((from m in _mappingRepository.Table
                             join r in _roleRepository.Table on m.CustomerRoleId equals r.Id
                             where m.CustomerId == customer.Id && r.Active && r.SystemName == customerRoleSystemName
                             select r).Any());

        public IList<CustomerRole> GetAllCustomerRoles(bool showHidden = false) =>
            _roleRepository.Table.Where(r => showHidden || r.Active).OrderBy(r => r.Name).ToList();

        public CustomerRole GetCustomerRoleBySystemName(string systemName) =>
            string.IsNullOrWhiteSpace(systemName) ? null : _roleRepository.Table.FirstOrDefault(r => r.SystemName == systemName);
    }
}

namespace Nop.Services.Discounts
{
    public interface IDiscountService
    {
        Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType = null);
        /// <summary>
        /// couponCode, discountName and showHidden are ignored in this form, so only the type
        /// filters, unlike nopCommerce.
        /// </summary>
        IList<Discount> GetAllDiscounts(DiscountType? discountType = null, string couponCode = null, string discountName = null, bool showHidden = false) =>
            GetAllDiscountsAsync(discountType).Result;
        Task InsertDiscountAsync(Discount discount);
        Discount GetDiscountById(int discountId);
        DiscountValidationResult ValidateDiscount(Discount discount, Customer customer);
        Task<Discount> GetDiscountByIdAsync(int discountId) => Task.FromResult(GetDiscountById(discountId));

        /// <summary>The discounts of the type, by coupon code and name; isActive keeps those whose dates hold now.</summary>
        async Task<IList<Discount>> GetAllDiscountsAsync(DiscountType? discountType, string couponCode, string discountName, bool showHidden,
            DateTime? startDateUtc, DateTime? endDateUtc, bool? isActive)
        {
            // startDateUtc, endDateUtc and showHidden are not applied; only isActive set to true
            // checks the discount's dates against the current UTC time.
            var now = DateTime.UtcNow;
            return (await GetAllDiscountsAsync(discountType)).Where(d => (string.IsNullOrEmpty(couponCode) || d.CouponCode == couponCode) &&
                (string.IsNullOrEmpty(discountName) || d.Name.Contains(discountName)) &&
                (isActive != true || (d.StartDateUtc == null || d.StartDateUtc <= now) && (d.EndDateUtc == null || d.EndDateUtc >= now))).ToList();
        }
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
        Currency GetCurrencyById(int currencyId, bool loadCacheable = true) => GetCurrencyByIdAsync(currencyId).Result;
        decimal ConvertCurrency(decimal amount, decimal exchangeRate);
        Task<decimal> ConvertFromPrimaryStoreCurrencyAsync(decimal amount, Currency targetCurrency) =>
            Task.FromResult(ConvertCurrency(amount, targetCurrency?.Rate ?? 1m));
        /// <summary>
        /// storeId is ignored, so currencies are not limited by store mapping here as they are in
        /// nopCommerce.
        /// </summary>
        Task<IList<Currency>> GetAllCurrenciesAsync(bool showHidden = false, int storeId = 0) =>
            Task.FromResult<IList<Currency>>(Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<Currency>>().Table
                .Where(c => showHidden || c.Published).OrderBy(c => c.DisplayOrder).ToList());
    }

    public class CurrencyService : ICurrencyService
    {
        private readonly IRepository<Currency> _currencyRepository;

        public CurrencyService(IRepository<Currency> currencyRepository) => _currencyRepository = currencyRepository;

        public Task<Currency> GetCurrencyByIdAsync(int currencyId) => _currencyRepository.GetByIdAsync(currencyId);

        /// <summary>
        /// A rate of zero leaves the amount unchanged here (e.g. 25 stays 25), whereas nopCommerce
        /// returns zero for a zero rate.
        /// </summary>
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
        Picture SetSeoFilename(int pictureId, string seoFilename);
        Task<string> GetPictureUrlAsync(int pictureId, int targetSize = 0, bool showDefaultPicture = true) =>
            Task.FromResult(GetPictureUrl(pictureId, targetSize, showDefaultPicture));
        Task<Picture> GetPictureByIdAsync(int pictureId);
        Picture GetPictureById(int pictureId) => GetPictureByIdAsync(pictureId).Result;
        string GetPictureUrl(Picture picture, int targetSize = 0, bool showDefaultPicture = true) =>
            picture == null ? string.Empty : GetPictureUrl(picture.Id, targetSize, showDefaultPicture);
        void DeletePicture(Picture picture);
        Picture InsertPicture(byte[] pictureBinary, string mimeType, string seoFilename, string altAttribute = null, string titleAttribute = null,
            bool isNew = true, bool validateBinary = true);
        string GetPictureSeName(string name);
        async Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true) =>
            (picture == null ? string.Empty : await GetPictureUrlAsync(picture.Id, targetSize, showDefaultPicture), picture);
        Task<Picture> InsertPictureAsync(byte[] pictureBinary, string mimeType, string seoFilename) =>
            Task.FromResult(InsertPicture(pictureBinary, mimeType, seoFilename));
        Task DeletePictureAsync(Picture picture)
        {
            DeletePicture(picture);
            return Task.CompletedTask;
        }
        Task<string> GetPictureSeNameAsync(string name) => Task.FromResult(GetPictureSeName(name));
        async Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize, bool showDefaultPicture, string storeLocation)
        {
            var url = (await GetPictureUrlAsync(picture, targetSize, showDefaultPicture)).Url;
            return (url.StartsWith('/') && storeLocation != null ? storeLocation.TrimEnd('/') + url : url, picture);
        }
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

        public Task<Picture> GetPictureByIdAsync(int pictureId) => _pictureRepository.GetByIdAsync(pictureId);

        public void DeletePicture(Picture picture)
        {
            var binaries = EngineContext.Current.Resolve<IRepository<PictureBinary>>();
            foreach (var binary in binaries.Table.Where(b => b.PictureId == picture.Id).ToList())
                binaries.DeleteAsync(binary).GetAwaiter().GetResult();
            _pictureRepository.DeleteAsync(picture).GetAwaiter().GetResult();
        }

        /// <summary>
        /// altAttribute, titleAttribute, isNew and validateBinary are ignored, so the bytes are
        /// stored as given, without the validation and resizing nopCommerce applies.
        /// </summary>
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

        public Picture SetSeoFilename(int pictureId, string seoFilename)
        {
            var picture = GetPictureByIdAsync(pictureId).Result;
            if (picture != null)
            {
                picture.SeoFilename = seoFilename;
                _pictureRepository.UpdateAsync(picture).GetAwaiter().GetResult();
            }
            return picture;
        }

        /// <summary>
        /// showDefaultPicture and targetSize are ignored. A missing picture gives an empty string,
        /// whereas nopCommerce returns the default picture's URL when showDefaultPicture is true.
        /// </summary>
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
        /// <summary>
        /// languageId, returnDefaultValue and ensureTwoPublishedLanguages are dropped, so the
        /// result is any active slug of the entity in any language.
        /// </summary>
        Task<string> GetSeNameAsync<T>(T entity, int? languageId, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity =>
            GetSeNameAsync(entity);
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

        /// <summary>
        /// ensureTwoPublishedLanguages is ignored, so a language's slug is looked up whenever
        /// languageId is positive. If none is found and returnDefaultValue is set, the language-0
        /// slug is returned; otherwise an empty string is returned.
        /// </summary>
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
            // No reserved slugs are refused and no length cap applies here, unlike nopCommerce. A
            // clash with another entity's slug appends -2, -3 and so on, e.g. red-shoes already
            // taken gives red-shoes-2.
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
        Store GetStoreById(int storeId);
        Task<IList<Store>> GetAllStoresAsync() => Task.FromResult(GetAllStores());
        Task<Store> GetStoreByIdAsync(int storeId) => Task.FromResult(GetAllStores().FirstOrDefault(s => s.Id == storeId));
    }

    public class StoreService : IStoreService
    {
        private readonly IRepository<Store> _storeRepository;

        public StoreService(IRepository<Store> storeRepository) => _storeRepository = storeRepository;

        public IList<Store> GetAllStores(bool showHidden = false) =>
            _storeRepository.Table.OrderBy(s => s.DisplayOrder).ThenBy(s => s.Id).ToList();

        public Store GetStoreById(int storeId) => _storeRepository.GetByIdAsync(storeId).Result;
    }

    public interface IStoreMappingService
    {
        int[] GetStoresIdsWithAccess<T>(T entity) where T : BaseEntity, IStoreMappingSupported;
        IList<StoreMapping> GetStoreMappings<T>(T entity) where T : BaseEntity, IStoreMappingSupported;
        void InsertStoreMapping<T>(T entity, int storeId) where T : BaseEntity, IStoreMappingSupported;
        void DeleteStoreMapping(StoreMapping storeMapping);
        bool Authorize<T>(T entity) where T : BaseEntity, IStoreMappingSupported;
        Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported;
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
        public Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity, IStoreMappingSupported
        {
            if (storeId == 0)
                return Task.FromResult(query);
            var name = typeof(TEntity).Name;
            var allowed = _storeMappingRepository.Table.Where(sm => sm.EntityName == name && sm.StoreId == storeId).Select(sm => sm.EntityId).ToList();
            return Task.FromResult(query.Where(e => !e.LimitedToStores || allowed.Contains(e.Id)));
        }
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService
    {
        Task<TPropType> GetAttributeAsync<TEntity, TPropType>(int entityId, string key, int storeId = 0, TPropType defaultValue = default);
        Task SaveAttributeAsync<TEntity, TPropType>(int entityId, string key, TPropType value, int storeId = 0);
        TPropType GetAttribute<TPropType>(BaseEntity entity, string key, int storeId = 0);
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
        {
            var group = entity.GetType().Name;
            var attribute = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<GenericAttribute>>().Table
                .FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == group && a.Key == key && a.StoreId == storeId);
            return Task.FromResult(attribute == null
                ? defaultValue
                : (TPropType)System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value));
        }
        async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            var repository = Nop.Core.Infrastructure.EngineContext.Current.Resolve<IRepository<GenericAttribute>>();
            var group = entity.GetType().Name;
            var text = System.ComponentModel.TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            var attribute = repository.Table.FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == group && a.Key == key && a.StoreId == storeId);
            if (attribute == null)
                await repository.InsertAsync(new GenericAttribute { EntityId = entity.Id, KeyGroup = group, Key = key, Value = text, StoreId = storeId });
            else
            {
                attribute.Value = text;
                await repository.UpdateAsync(attribute);
            }
        }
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

namespace Nop.Services.Vendors
{
    public interface IVendorService
    {
        IList<Vendor> GetAllVendors(bool showHidden = false);
        Task<Vendor> GetVendorByIdAsync(int vendorId) => Task.FromResult(GetAllVendors(true).FirstOrDefault(v => v.Id == vendorId));
    }

    public class VendorService : IVendorService
    {
        private readonly Nop.Core.Data.IRepository<Vendor> _vendorRepository;

        public VendorService(Nop.Core.Data.IRepository<Vendor> vendorRepository) => _vendorRepository = vendorRepository;

        /// <summary>
        /// showHidden is ignored, so inactive and deleted vendors are listed too, whereas
        /// nopCommerce always drops deleted vendors and drops inactive ones unless showHidden is
        /// set.
        /// </summary>
        public IList<Vendor> GetAllVendors(bool showHidden = false) => _vendorRepository.Table.OrderBy(v => v.Name).ToList();
    }
}

/*
 * Answers the storefront's sticker queries: which products belong to a sticker record, which
 * sticker records apply to a product, and which are shown on the home page. Each public method
 * forwards to a helper after at most a null check. The constructor takes every repository and
 * service by injection and reads the debug setting once; that flag also configures the logger
 * instance that the logging helpers write through. The utility methods narrow an IQueryable by
 * store mapping or by customer-role ACL. Both check first whether any mapping or ACL row exists
 * for the entity's type name, and return the query unchanged when none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Logger;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Discounts;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Tax;
using StickerCondition = MelveVo.Plugin.Misc.StickerManager.Domain.StickerCondition;
using StickerRecord = MelveVo.Plugin.Misc.StickerManager.Domain.StickerRecord;
using Nop.Core.Domain.Discounts;

namespace MelveVo.Plugin.Misc.StickerManager.Services
{
    public partial class StickerManagerProcessingService : IStickerManagerProcessingService
    {
        #region Private Readonly Members

        private readonly IRepository<StickerRecord> _stickermaprepository;
        private readonly IRepository<StickerProduct> _stickerProductmaprepository;
        private readonly IRepository<StickerCategory> _stickerCategoryMapRepository;
        private readonly IRepository<StickerManufacturer> _stickerManufacturerMapRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductCategory> _productCategoryRepository;
        private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
        private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
        private readonly IRepository<StoreMapping> _storeMappingRepository;
        private readonly IRepository<AclRecord> _aclRecordRepository;
        private readonly IRepository<DiscountProductMapping> _discountProductMappingRepository;
        /// <summary>
        /// Sticker-level service dependency; the methods shown here never call it directly, but it
        /// is exposed again through the _stickerManagerService alias.
        /// </summary>
        private readonly IStickerManagerService _stickerService;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        private readonly IProductAttributeService _productAttributeService;
        private readonly IDiscountService _discountService;
        private readonly ICustomerService _customerService;
        private readonly IAclService _aclService;
        private readonly IStoreMappingService _storeMappingService;
        private readonly ITaxService _taxService;
        private readonly IPriceCalculationService _priceCalculationService;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly IWorkContext _workContext;
        /// <summary>
        /// Settings object supplied by injection; only its showDebugInfo value is read here, in the
        /// constructor.
        /// </summary>
        private readonly StickerManagerSettings _stickerSettings;
        /// <summary>
        /// Logger instance owned by this service. It is built in the constructor from the debug
        /// flag rather than injected, so each service instance gets its own.
        /// </summary>
        private readonly AllaVex _stickerLogger;
        /// <summary>
        /// Snapshot of the settings' debug flag taken at construction. Because it is a copied bool,
        /// later changes to the settings object are not seen by this instance.
        /// </summary>
        private bool _showDebugInfo;

        //the names the pieces .2 to .5 use for the members above
        private IRepository<StickerRecord> _stickerRecordRepository => _stickermaprepository;
        /// <summary>
        /// Each alias is an expression-bodied getter returning an existing field, so no new state
        /// is added. _stickerManagerRepository and _stickerProductRepository both give the same
        /// StickerProduct repository. DebugEnabled and _enableLogging both read _showDebugInfo.
        /// </summary>
        private IRepository<StickerProduct> _stickerManagerRepository => _stickerProductmaprepository;
        private IRepository<StickerProduct> _stickerProductRepository => _stickerProductmaprepository;
        private IRepository<StickerCategory> _stickerCategoryRepository => _stickerCategoryMapRepository;
        private IRepository<StickerManufacturer> _stickerManufacturerRepository => _stickerManufacturerMapRepository;
        private IStickerManagerService _stickerManagerService => _stickerService;
        private ICategoryService _productCategoryService => _categoryService;
        private AllaVex _logger => _stickerLogger;
        private bool DebugEnabled => _showDebugInfo;
        private bool _enableLogging => _showDebugInfo;

        #endregion

        #region Ctor

        /// <summary>
        /// Every dependency arrives through this constructor and is stored unchanged. The only
        /// derived state is the debug flag and the logger built from it.
        /// </summary>
        public StickerManagerProcessingService(
            IRepository<StickerRecord> stickermaprepository,
            IRepository<StickerProduct> stickerProductmaprepository,
            IRepository<StickerCategory> stickerCategoryMapRepository,
            IRepository<StickerManufacturer> stickerManufacturerMapRepository,
            IRepository<Product> productRepository,
            IRepository<ProductCategory> productCategoryRepository,
            IRepository<ProductManufacturer> productManufacturerRepository,
            IRepository<LocalizedProperty> localizedPropertyRepository,
            IRepository<StoreMapping> storeMappingRepository,
            IRepository<AclRecord> aclRecordRepository,
            IRepository<DiscountProductMapping> discountProductMappingRepository,
            IStickerManagerService stickerService,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            ISpecificationAttributeService specificationAttributeService,
            IProductAttributeService productAttributeService,
            IDiscountService discountService,
            ICustomerService customerService,
            IAclService aclService,
            IStoreMappingService storeMappingService,
            ITaxService taxService,
            IPriceCalculationService priceCalculationService,
            IStaticCacheManager staticCacheManager,
            IWorkContext workContext,
            StickerManagerSettings stickerSettings)
        {
            _stickermaprepository = stickermaprepository;
            _stickerProductmaprepository = stickerProductmaprepository;
            _stickerCategoryMapRepository = stickerCategoryMapRepository;
            _stickerManufacturerMapRepository = stickerManufacturerMapRepository;
            _productRepository = productRepository;
            _productCategoryRepository = productCategoryRepository;
            _productManufacturerRepository = productManufacturerRepository;
            _localizedPropertyRepository = localizedPropertyRepository;
            _storeMappingRepository = storeMappingRepository;
            _aclRecordRepository = aclRecordRepository;
            _discountProductMappingRepository = discountProductMappingRepository;
            _stickerService = stickerService;
            _productService = productService;
            _categoryService = categoryService;
            _manufacturerService = manufacturerService;
            _specificationAttributeService = specificationAttributeService;
            _productAttributeService = productAttributeService;
            _discountService = discountService;
            _customerService = customerService;
            _aclService = aclService;
            _storeMappingService = storeMappingService;
            _taxService = taxService;
            _priceCalculationService = priceCalculationService;
            _staticCacheManager = staticCacheManager;
            _workContext = workContext;
            _stickerSettings = stickerSettings;
            // This must run before the logger is created on the next line, because the logger
            // receives this value; swapping the two lines would pass the default false.
            _showDebugInfo = _stickerSettings.showDebugInfo;

            _stickerLogger = new AllaVex(_showDebugInfo);
        }

        #endregion

        #region Utilities


        /// <summary>
        /// Apply store mapping to the passed query
        /// </summary>
        /// <typeparam name="TEntity">Type of entity</typeparam>
        /// <param name="query">Query</param>
        /// <param name="storeId">Store identifier</param>
        /// <returns>Queryable entity</returns>
        protected virtual async Task<IQueryable<TEntity>> WithStoreMappingAsync<TEntity>(IQueryable<TEntity> query,
            int storeId) where TEntity : BaseEntity, IStoreMappingSupported
        {
            // A null query fails fast here rather than inside the LINQ composition below.
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            // Shortcut: if the StoreMapping table holds no row for this entity type at all, no
            // entity of the type can be store-limited. The query is returned as is, avoiding the
            // join.
            if (!await AreAppStoreModificationsExist<TEntity>())
                return query;

            // Left join of entities to their store-mapping rows. Example: a product with Id 7,
            // LimitedToStores true, has mapping rows for stores 1 and 2. With storeId 2 only the
            // store-2 row passes the where clause, so the product appears once. An entity with no
            // mapping rows gets a null row from DefaultIfEmpty and survives only through
            // !LimitedToStores.
            return from entityWithStoreMapping in query
                   join storeMapping in _storeMappingRepository.Table
                       on new
                       {
                           // The join key pairs the entity Id with the CLR type name, e.g.
                           // "Product". Mapping rows are therefore matched by the exact class name
                           // stored in EntityName.
                           EntityId = entityWithStoreMapping.Id,
                           EntityName = typeof(TEntity).Name
                       }
                       equals new
                       {
                           EntityId = storeMapping.EntityId,
                           EntityName = storeMapping.EntityName
                       } into entityWithStoreMappingGroup
                   from storeMapping in entityWithStoreMappingGroup.DefaultIfEmpty()
                   where !entityWithStoreMapping.LimitedToStores ||
                             storeMapping.StoreId == storeId
                   select entityWithStoreMapping;
        }


        /// <summary>
        /// Returns true if there are some app store limitations
        /// </summary>
        /// <returns></returns>

        protected virtual async Task <bool> AreAppStoreModificationsExist<TEntity>()
            where TEntity : BaseEntity, IStoreMappingSupported
        {
            // Runs an existence query against the database on each call; nothing shown here caches
            // the result between calls.
            return await _storeMappingRepository.Table.AnyAsync(x => x.EntityName == typeof(TEntity).Name);
        }


        /// <summary>
        /// Alias with a different name that simply returns the store-mapping existence check.
        /// </summary>
        protected virtual Task<bool> IsEntityMappingExistsAsync<TEntity>() where TEntity : BaseEntity, IStoreMappingSupported =>
            AreAppStoreModificationsExist<TEntity>();

        /// <summary>
        /// The ACL counterpart of the store check. It is true as soon as any AclRecord row carries
        /// this entity type's name, whichever role it names.
        /// </summary>
        protected virtual Task<bool> AreAclModificationsExist<TEntity>() where TEntity : BaseEntity, IAclSupported =>
            _aclRecordRepository.Table.AnyAsync(x => x.EntityName == typeof(TEntity).Name);

        /// <summary>
        /// Same behavior as WithStoreMappingAsync under another name.
        /// </summary>
        protected virtual Task<IQueryable<TEntity>> ApplyStoreMappingAsync<TEntity>(IQueryable<TEntity> query, int storeId)
            where TEntity : BaseEntity, IStoreMappingSupported => WithStoreMappingAsync(query, storeId);

        /// <summary>
        /// Overload selected for store-mapped types by the int storeId argument; the int[] overload
        /// below applies ACL instead.
        /// </summary>
        protected virtual Task<IQueryable<TEntity>> GetFilteredQueryAsync<TEntity>(IQueryable<TEntity> query, int storeId)
            where TEntity : BaseEntity, IStoreMappingSupported => WithStoreMappingAsync(query, storeId);

        /// <summary>
        /// Same behavior as WithAclAsync under another name.
        /// </summary>
        protected virtual Task<IQueryable<TEntity>> ApplyAclAsync<TEntity>(IQueryable<TEntity> query, int[] customerRoleIds)
            where TEntity : BaseEntity, IAclSupported => WithAclAsync(query, customerRoleIds);

        /// <summary>
        /// Overload chosen by the int[] role-id argument; it forwards to the ACL filter.
        /// </summary>
        protected virtual Task<IQueryable<TEntity>> GetFilteredQueryAsync<TEntity>(IQueryable<TEntity> query, int[] customerRoleIds)
            where TEntity : BaseEntity, IAclSupported => WithAclAsync(query, customerRoleIds);

        /// <summary>
        /// Both logging helpers forward to the same logger call. The logger was constructed with
        /// the debug flag, so these helpers add no check of their own.
        /// </summary>
        protected virtual Task WriteDebugLogAsync(string message) => _stickerLogger.LogMessageAsync(message);

        protected virtual Task LogDebugAsync(string message) => _stickerLogger.LogMessageAsync(message);

        /// <summary>
        /// Apply ACL to the passed query
        /// </summary>
        /// <typeparam name="TEntity">Type of entity</typeparam>
        /// <param name="query">Query</param>
        /// <param name="customerRoleIds">Array of customer role identifiers</param>
        /// <returns>Queryable entities</returns>
        protected virtual async Task<IQueryable<TEntity>> WithAclAsync<TEntity>(IQueryable<TEntity> query,
            int[] customerRoleIds) where TEntity : BaseEntity, IAclSupported
        {
            // Both arguments are required, and a null role array throws. An empty array is handled
            // differently, on the check below.
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            if (customerRoleIds == null)
                throw new ArgumentNullException(nameof(customerRoleIds));

            // With no role ids given, the query comes back unfiltered, so every entity stays
            // visible regardless of SubjectToAcl.
            if (!customerRoleIds.Any())
                return query;

            // As with store mapping, if no ACL row exists for this entity type at all, filtering
            // is skipped.
            if (!await AreAclModificationsExist<TEntity>())
                return query;

            // An entity passes when it is not subject to ACL, or when at least one ACL row for it
            // names one of the given roles. Example: entity with ACL rows for roles 3 and 5,
            // customerRoleIds {1, 5}: role 5 matches and the entity is kept. With roles {1, 2} it
            // is dropped. The correlated Any yields each entity at most once.
            return query.Where(entityWithAcl => !entityWithAcl.SubjectToAcl ||
                _aclRecordRepository.Table.Any(aclr => aclr.EntityName == typeof(TEntity).Name
                                                       && aclr.EntityId == entityWithAcl.Id
                                                       && customerRoleIds.Contains(aclr.CustomerRoleId)));
        }



        #endregion

        #region Methods


        /// <summary>
        /// Gets all products by sticker record's Id
        /// </summary>
        /// <param name="stickerRecord">Sticker record</param>
        /// <param name="orderBy">Products sorting</param>
        /// <param name="store">Store to show record for</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the list of product
        /// </returns>
        public virtual async Task<IPagedList<Product>> GetAllProductsByStickerSystemNameAsync(
                                                            StickerRecord stickerRecord,
                                                            Store store,
                                                            ProductSortingEnum orderBy = ProductSortingEnum.Position,
                                                            int pageIndex = 0,
                                                            int pageSize = int.MaxValue)
        {
            // A null sticker record produces an empty paged list built with the caller's pageIndex
            // and pageSize, without touching the database.
            if (stickerRecord == null)
                return new PagedList<Product>(new List<Product>(), pageIndex, pageSize);

            // The helper takes its arguments in a different order, paging before sorting, so
            // orderBy moves to the last position here.
            return await GetProductsAsync(stickerRecord, store, pageIndex, pageSize, orderBy);
        }

        /// <summary>
        /// Retrieve StickerRecords for a certain product Id
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="storeId"></param>
        /// <param name="allowedCustomerRolesIds"></param>
        /// <returns>List with sticker records</returns>
        public async Task<IList<StickerRecord>> GetStickerRecordsByProductIdAsync(int productId, int storeId, int[] allowedCustomerRolesIds, decimal price)
        {
            // Forwards the product, store and role ids to the product-level lookup and returns its
            // list unchanged.
            return await GetStickersByProductIdAsync(productId, storeId, allowedCustomerRolesIds);
        }

        /// <summary>
        /// Gets all sticker records displayed on the home page
        /// </summary>
        /// <param name="allowedCustomerRolesIds">List of customer role identifiers to check</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the list of stickers records
        /// </returns>
        public virtual async Task<IList<StickerRecord>> GetStickerRecordsForHomePageAsync(int storeId, int[] allowedCustomerRolesIds)
        {
            // Home-page stickers come from the general applicable-records lookup, filtered only by
            // store id and role ids; nothing further is selected here.
            return await GetApplicableStickerRecordsAsync(storeId, allowedCustomerRolesIds);
        }


        #endregion
    }
}

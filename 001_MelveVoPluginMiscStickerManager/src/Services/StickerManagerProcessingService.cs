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
        private readonly StickerManagerSettings _stickerSettings;
        private readonly AllaVex _stickerLogger;
        private bool _showDebugInfo;

        #endregion

        #region Ctor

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
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            if (!await AreAppStoreModificationsExist<TEntity>())
                return query;

            return from entityWithStoreMapping in query
                   join storeMapping in _storeMappingRepository.Table
                       on new
                       {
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
            return _stickerSettings.DoAppStoreModeIgnoreStoreLimitations
                   ? false
                   : await _storeMappingRepository.Table.AnyAsync(x => x.EntityName == typeof(TEntity).Name);
        }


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
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            if (customerRoleIds == null)
                throw new ArgumentNullException(nameof(customerRoleIds));

            if (!customerRoleIds.Any())
                return query;

            if (!await AreAclModificationsExist<TEntity>())
                return query;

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

            if (stickerRecord == null)
                return new PagedList<Product>(new List<Product>(), pageIndex, pageSize);

            if (stickerRecord.DoLoadByCondition)
                return await _productService.SearchProductsAsync(pageIndex, pageSize, orderBy: orderBy);

            #region Selecting by Product ID

            List<Task<List<int>>> tasksOfSticking;

            var settingMode = await _stickerSettings.GetSettingsModeAsync(_stickerService, nameof(StickerGetterMode.AsSingleQuery), 0, store.Id);

            List<int> uniqueProductsIds = new();

            int ownerId = await _stickerService.GetStickerOwnerIdAsync(stickerRecord.Id);

            switch (settingMode)
            {
                case StickerGetterMode.AsSingleQuery:
                    uniqueProductsIds = await _stickerService.SearchOfExistingProductsWithStickers(stickerRecord,
                        await _stickerService.GetStickerConditionsByStickerIdAsync(stickerRecord.Id, false), store, ownerId);
                    break;
                case StickerGetterMode.AsMultiQueries:

                    ownerId = 0;
                    var conditions = await _stickerService.GetStickerConditionsByStickerIdAsync(stickerRecord.Id, false);

                    tasksOfSticking = conditions.Select(async c => await _stickerService.SearchOfExistingProductsWithStickers(stickerRecord, new[] { c }, store, ownerId)).ToList();

                    List<List<int>> maps = (await Task.WhenAll(tasksOfSticking)).ToList();

                    foreach (var map in maps)
                        uniqueProductsIds.AddRange(map);

                    uniqueProductsIds = uniqueProductsIds.Distinct().ToList();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(settingMode));

            }
            #endregion

            var products = await _productService.GetProductsByIdsAsync(uniqueProductsIds.ToArray());

            return new PagedList<Product>(products, pageIndex, pageSize);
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
            List<StickerRecord> allStickerRecords;

            var stickerRecords = _stickermaprepository.Table.Where(x => x.StickerType == 0);



            var stickersWithProductQuery = _stickerProductmaprepository.Table
                .Join(_stickermaprepository.Table,
                    o => o.StickerId,
                    m => m.Id,
                    (o, m) => new { StickerProductMap = o, StickerRecord = m })
                .Where(p => p.StickerProductMap.ProductId == productId)
                .Where(x => x.StickerRecord.MinPrice <= price && x.StickerRecord.MaxPrice >= price)
                .Select(o => o.StickerRecord);

            stickerRecords = stickerRecords.Union(stickersWithProductQuery);


            var stickersForCategoriesIdQuery = _stickerCategoryMapRepository.Table
                .Join(_stickermaprepository.Table,
                    o => o.StickerId,
                    m => m.Id,
                    (o, m) => new { StickerCategoryMap = o, StickerRecord = m })
                .Join(_productCategoryRepository.Table,
                    s => s.StickerCategoryMap.CategoryId,
                    p => p.CategoryId,
                    (s, p) => new { s.StickerCategoryMap, s.StickerRecord, ProductCategoryMap = p })
                .Where(x => x.ProductCategoryMap.ProductId == productId)
                .Where(x => x.StickerRecord.MinPrice <= price && x.StickerRecord.MaxPrice >= price)
                .Select(x => x.StickerRecord);

            stickerRecords = stickerRecords.Union(stickersForCategoriesIdQuery);


            var stickersForManufacturersIdQuery = _stickerManufacturerMapRepository.Table
                .Join(_stickermaprepository.Table,
                    o => o.StickerId,
                    m => m.Id,
                    (o, m) => new { StickerManufacturerMap = o, StickerRecord = m })
                .Join(_productManufacturerRepository.Table,
                    s => s.StickerManufacturerMap.ManufacturerId,
                    p => p.ManufacturerId,
                    (s, p) => new { s.StickerManufacturerMap, s.StickerRecord, ProductManufacturerMap = p })
                .Where(x => x.ProductManufacturerMap.ProductId == productId)
                .Where(x => x.StickerRecord.MinPrice <= price && x.StickerRecord.MaxPrice >= price)
                .Select(x => x.StickerRecord);

            stickerRecords = stickerRecords.Union(stickersForManufacturersIdQuery).Distinct();

            //apply store mapping
            allStickerRecords = (await WithStoreMappingAsync(stickerRecords, storeId)).ToList();

            //apply ACL. Customer Roles mapping
            allStickerRecords = (await WithAclAsync(allStickerRecords.AsQueryable(), allowedCustomerRolesIds)).ToList();

            allStickerRecords = allStickerRecords.OrderBy(s => s.SubjectToAcl)
                                                .ThenBy(s => s.LimitedToStores)
                                                .ThenBy(s => s.DisplayOrder)
                                                .ThenBy(s => s.Id)
                                                .ToList();
            return allStickerRecords;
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
            List<StickerRecord> stickerRecords;

            var displaySettings = _stickerSettings.GetDisplaySetting(DisplayStickersMode.StickerHomePage);

            stickerRecords = await _stickermaprepository.Table.Where(x => x.DisplayOnHomePage && (displaySettings.ExcludedABFlags.Contains(_stickerSettings.ABFlag) || _stickerSettings.ABFlag == ABFlags.None))
                .Union(_stickermaprepository.Table.Where(x => !x.DisplayOnHomePage && (displaySettings.PriorityABFlags.Contains(_stickerSettings.ABFlag) || _stickerSettings.ABFlag == ABFlags.None))).ToListAsync();

            stickerRecords = (await WithStoreMappingAsync(stickerRecords.AsQueryable(), storeId)).ToList();

            stickerRecords = (await WithAclAsync(stickerRecords.AsQueryable(), allowedCustomerRolesIds)).ToList();



            stickerRecords = stickerRecords.OrderBy(s => s.SubjectToAcl).ThenBy(s => s.LimitedToStores)
                                            .ThenBy(s => s.TopMenuDisplayOrder)
                                            .ThenBy(s => s.Id)
                                            .ToList();

            return stickerRecords;
        }


        #endregion
    }
}

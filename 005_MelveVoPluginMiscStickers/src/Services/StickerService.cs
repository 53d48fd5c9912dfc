/*
 * Handles data access for stickers: create, read, update and delete for sticker records and for
 * their product, category, manufacturer and condition mappings, plus two lookups. On SQL Server
 * those lookups run stored procedures; on other providers they call fallback methods. Every
 * insert, update or delete writes through a repository, then clears every cache entry under the
 * shared sticker prefix, then publishes the matching entity event. GetStickerRecordsByProductId is
 * the read path. It caches the raw sticker list per product, role set and store, and on every call
 * it then filters that list by the current date window and by each sticker's conditions. The
 * current customer's active role ids, read from the work context, shape both the cache key and the
 * stored procedure input. Debug text is collected in a StringBuilder and written through AllaVex
 * only when the debug setting was on at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using MelveVo.Plugin.Misc.Stickers.Domain;
using Nop.Services.Catalog;
using Nop.Services.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using System.Text;
using Nop.Core.Domain.Stores;
using Nop.Services.Stores;
using Nop.Core.Domain.Discounts;
using MelveVo.Plugin.Misc.Stickers.Extensions;
using MelveVo.Plugin.Misc.Stickers.Data;
using Nop.Data;
using MelveVo.Plugin.Misc.Stickers.Logger;
using Nop.Web.Framework;

namespace MelveVo.Plugin.Misc.Stickers.Services
{
    /// <summary>
    /// Sticker service
    /// </summary>
    public partial class StickerService : IStickerService
    {
        /// <summary>
        /// Copied from the settings once, in the constructor, so a later settings change is not
        /// seen by an existing instance. It guards every debug append and the final log write.
        /// </summary>
        private bool _showDebugInfo;
        /// <summary>
        /// Plugin logger built in the constructor from the debug flag; only LogMessage writes to
        /// it.
        /// </summary>
        private readonly AllaVex _logger;
        #region statics

        /// <summary>
        /// Both cache key formats below begin with this prefix, so the single RemoveByPrefix call
        /// in each write method drops cached product lookups and cached condition lists together.
        /// </summary>
        private const string STICKERS_PATTERN_KEY = "MelveVo.Stickers.";
        /// <summary>
        /// Key for stickers by product caching
        /// </summary>
        /// <remarks>
        /// {0} : product id
        /// {1} : comma separated customer role ids
        /// {2} : store id
        /// </remarks>
        private const string STICKERS_BY_PRODUCT_KEY = "MelveVo.Stickers.ProductId.{0}.Product.{1}-{2}";

        /// <summary>
        /// Key for sticker conditions caching
        /// </summary>
        /// <remarks>
        /// {0} : sticker record id
        /// </remarks>
        private const string STICKERS_CONDITIONS_BY_STICKERRECORD_KEY = "MelveVo.Stickers.Conditions.StickerId-{0}";
        #endregion

        #region fields
        /// repositories
        private readonly Nop.Core.Data.IRepository<StickerRecord> _stickerRepository;
        /// <summary>
        /// Mapping repositories. Each mapping type has a by-sticker reader, a by-id reader, insert
        /// and delete; categories, manufacturers and conditions also have update.
        /// </summary>
        private readonly Nop.Core.Data.IRepository<StickerProduct> _stickerProductRepository;
        private readonly Nop.Core.Data.IRepository<StickerCategory> _stickerCategoryRepository;
        private readonly Nop.Core.Data.IRepository<StickerManufacturer> _stickerManufacturerRepository;
        private readonly Nop.Core.Data.IRepository<StickerCondition> _stickerConditionRepository;
        private readonly Nop.Core.Data.IRepository<Nop.Core.Domain.Security.AclRecord> _aclRepository;
        private readonly Nop.Core.Data.IRepository<StoreMapping> _storeMappingRepository;
        /// services
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IManufacturerService _manufacturerService;
        private readonly ISpecificationAttributeService _specificationAttributeService;
        /// settings and Extras
        private readonly CatalogSettings _catalogSettings;
        private readonly IEventPublisher _eventPublisher;
        /// <summary>
        /// Holds the per-product sticker lists and the per-sticker condition lists, keyed by the
        /// formats above.
        /// </summary>
        private readonly IStaticCacheManager _cacheManager;
        /// <summary>
        /// Records exceptions from the sticker lookup whatever the debug flag is set to.
        /// </summary>
        private readonly ILogger _logger_nop;
        /// <summary>
        /// Supplies the current customer, whose active role ids feed the cache key and the stored
        /// procedure inputs.
        /// </summary>
        private readonly IWorkContext _workContext;
        private readonly IDbContext _dbContext;
        /// <summary>
        /// Its runtime type picks the SQL Server path or the fallback path, and it creates the
        /// DbParameter objects passed to the stored procedures.
        /// </summary>
        private readonly IDataProvider _dataProvider;
        /// <summary>
        /// Plugin settings; the constructor reads only the debug flag from them.
        /// </summary>
        private readonly StickersSettings _stickerSettings;
        #endregion

        #region ctor

        public StickerService(Nop.Core.Data.IRepository<StickerRecord> stickermaprepository,
            Nop.Core.Data.IRepository<StickerProduct> stickerProductmaprepository,
            Nop.Core.Data.IRepository<StickerCategory> stickerCategoryMapRepository,
            Nop.Core.Data.IRepository<StickerManufacturer> stickerManufacturerMapRepository,
            Nop.Core.Data.IRepository<StickerCondition> stickerConditionMapRepository,
            Nop.Core.Data.IRepository<Nop.Core.Domain.Security.AclRecord> aclRepository,
            Nop.Core.Data.IRepository<StoreMapping> storeMappingRepository,
            IProductService productService,
            ICategoryService categoryService,
            IManufacturerService manufacturerService,
            ISpecificationAttributeService specificationAttributeService,
            CatalogSettings catalogSettings,
            IStoreMappingService storeMappingService,
            IEventPublisher eventPublisher,
            IStaticCacheManager cacheManager,
            ILogger logger,
            IWorkContext workContext,
            IDbContext dbContext,
            IDataProvider dataProvider,
            StickersSettings stickerSettings)
        {
            this._stickerRepository = stickermaprepository;
            this._stickerProductRepository = stickerProductmaprepository;
            this._stickerCategoryRepository = stickerCategoryMapRepository;
            this._stickerManufacturerRepository = stickerManufacturerMapRepository;
            this._stickerConditionRepository = stickerConditionMapRepository;
            this._aclRepository = aclRepository;
            this._storeMappingRepository = storeMappingRepository;
            this._productService = productService;
            this._categoryService = categoryService;
            this._manufacturerService = manufacturerService;
            this._specificationAttributeService = specificationAttributeService;
            this._catalogSettings = catalogSettings;
            this._eventPublisher = eventPublisher;
            this._cacheManager = cacheManager;
            this._logger_nop = logger;
            this._workContext = workContext;
            this._dbContext = dbContext;
            this._dataProvider = dataProvider;
            this._stickerSettings = stickerSettings;
            // The flag must be read before the next line, which builds the logger with it.
            this._showDebugInfo = _stickerSettings.showDebugInfo;
            this._logger = new AllaVex(_showDebugInfo);
            return;
        }

        /// <summary>
        /// Checks the flag again, so text reaches the logger only in debug mode even if a caller
        /// skips its own check.
        /// </summary>
        private void LogMessage(String message)
        {
            if (_showDebugInfo)
            {
                _logger.LogMessage(message);
            }
            return;
        }
        #endregion


        #region methods

        /// <summary>
        /// Gets all sticker records
        /// </summary>
        /// <param name="productId"> Product ID to filter by</param>
        /// <param name="categoryId"> Cateogyr ID to filter by</param>
        /// <param name="manufacturerId"> Manufacturer ID to filter by</param>
        /// <param name="discountId"> Discount ID to filter by</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>Sticker records</returns>
        public virtual IPagedList<StickerRecord> GetAllStickerRecords(int productId = 0,
            int categoryId = 0, int manufacturerId = 0, int discountId = 0,
            int pageIndex = 0, int pageSize = 2147483646, bool showHidden = false)
        {
            // Builds the query step by step. Each id filter applies only when its argument is
            // positive, so 0 means no filter on that field.
            var query = _stickerRepository.Table;
            // Unpublished stickers are kept only when showHidden is true.
            if (!showHidden)
                query = query.Where(m => m.Published);
            // Soft-deleted stickers (see DeleteStickerRecord) are excluded even when showHidden is
            // true.
            query = query.Where(m => !m.Deleted);
            // Several positive ids combine as AND, since each step narrows the query built so far.
            if (discountId > 0)
                query = query.Where(sm => sm.DiscountId == discountId);
            // The second from clause joins through the sticker's product mapping collection,
            // keeping stickers that have a mapping row for productId; category and manufacturer
            // below work the same way.
            if (productId > 0)
                query = from co in query
                        from p in co.StickerProductRecords.Where(p => p.ProductId == productId)
                        select co;
            if (categoryId > 0)
                query = from co in query
                        from p in co.StickerCategoryRecords.Where(p => p.CategoryId == categoryId)
                        select co;
            if (manufacturerId > 0)
                query = from co in query
                        from p in co.StickerManufacturerRecords.Where(p => p.ManufacturerId == manufacturerId)
                        select co;
            // int.MaxValue is mapped to 2147483646, the same value as the default, so both ask for
            // every row in one page.
            if (pageSize == int.MaxValue)
                pageSize = 2147483646;
            // Descending Id puts the most recently inserted records first.
            query = query.OrderByDescending(m=>m.Id);
            // ToList loads every matching row, and PagedList then cuts the page in memory; with 25
            // rows, pageIndex 1 and pageSize 10, the page holds rows 11 to 20 of the ordered list.
            return new PagedList<StickerRecord>(query.ToList(), pageIndex, pageSize);
        }


        /// <summary>
        /// Inserts a sticker record
        /// </summary>
        /// <param name="stickerRecord">Sticker record</param>
        public virtual void InsertStickerRecord(StickerRecord stickerRecord)
        {
            // Null is rejected before the repository, cache or event publisher is touched.
            if (stickerRecord == null)
                throw new ArgumentNullException("stickerRecord");

            // Write first, then clear the cache, then publish, so no cached product lookup still
            // holds a list from before the insert.
            _stickerRepository.Insert(stickerRecord);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityInserted(stickerRecord);

            return;
        }

        /// <summary>
        /// Gets a sticker record
        /// </summary>
        /// <param name="stickerRecordId">Sticker record identifier</param>
        /// <returns>StickerRecord</returns>
        public virtual StickerRecord GetStickerRecordById(int stickerRecordId)
        {
            // Id 0 returns null without a database call; any other id, negative ones included,
            // goes to the repository.
            if (stickerRecordId == 0)
                return null;

            return _stickerRepository.GetById(stickerRecordId);
        }


        /// <summary>
        /// Updates the sticker record
        /// </summary>
        /// <param name="stickerRecord">Sticker record</param>
        public virtual void UpdateStickerRecord(StickerRecord stickerRecord)
        {
            // Same guard as insert: null throws before anything changes.
            if (stickerRecord == null)
                throw new ArgumentNullException("stickerRecord");

            // Same write, clear and publish order as insert, with the updated event.
            _stickerRepository.Update(stickerRecord);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityUpdated(stickerRecord);

            return;
        }

        /// <summary>
        /// Deletes a sticker record
        /// </summary>
        /// <param name="stickerRecord">Sticker record</param>
        public virtual void DeleteStickerRecord(StickerRecord stickerRecord)
        {
            // Null throws before the Deleted flag is touched.
            if (stickerRecord == null)
                throw new ArgumentNullException("stickerRecord");

            // Soft delete: the row stays in the table with Deleted set, which GetAllStickerRecords
            // filters out. The event published is still EntityDeleted. GetStickerRecordById does
            // not check the flag, so the record stays reachable by id.
            stickerRecord.Deleted = true;
            _stickerRepository.Update(stickerRecord);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityDeleted(stickerRecord);

            return;
        }

        /// <summary>
        /// Gets sticker Products by sticker identifier
        /// </summary>
        /// <param name="stickerId">Sticker identifier</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="pageSize">Page size</param>
        /// <returns>IPagedList<StickerProduct></returns>
        public virtual IPagedList<StickerProduct> GetStickerProductsByStickerId(int stickerId,
            int pageIndex, int pageSize)
        {
            // Sticker id 0 yields an empty page with the requested index and size, and no query is
            // run.
            if (stickerId == 0)
                return new PagedList<StickerProduct>(new List<StickerProduct>(), pageIndex, pageSize);

            // Every product mapping row pointing at this sticker.
            var query = from ip in _stickerProductRepository.Table
                        where ip.StickerId == stickerId
                        select ip;

            // The query goes to PagedList without being loaded and ordered by Id, so pages follow
            // a fixed order; false asks for the page items, not only a total count.
            return new PagedList<StickerProduct>(query.OrderBy(ip => ip.Id), pageIndex, pageSize, false);
        }
        /// <summary>
        /// Gets a sticker product record
        /// </summary>
        /// <param name="stickerId">Sticker product record identifier</param>
        /// <returns>Sticker product record</returns>
        public virtual StickerProduct GetStickerProductById(int stickerId)
        {
            // Id 0 returns null without a database call.
            if (stickerId == 0)
                return null;

            return _stickerProductRepository.GetById(stickerId);
        }

        /// <summary>
        /// Deletes a sticker product record
        /// </summary>
        /// <param name="stickerProduct">Sticker product record</param>
        public virtual void DeleteStickerProduct(StickerProduct stickerProduct)
        {
            // Null throws before the repository call.
            if (stickerProduct == null)
                throw new ArgumentNullException("stickerProduct");

            // Mapping rows are removed from the table outright, unlike sticker records, which are
            // only flagged.
            _stickerProductRepository.Delete(stickerProduct);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityDeleted(stickerProduct);

            return;
        }


        /// <summary>
        /// Inserts a sticker Product mapping
        /// </summary>
        /// <param name="stickerProduct">Sticker Product mapping</param>
        public virtual void InsertStickerProduct(StickerProduct stickerProduct)
        {
            // Null throws before the repository call.
            if (stickerProduct == null)
                throw new ArgumentNullException("stickerProduct");

            // After the insert, the prefix clear makes the next product lookup reload stickers
            // with this mapping.
            _stickerProductRepository.Insert(stickerProduct);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityInserted(stickerProduct);

            return;
        }




        /// <summary>
        /// Gets sticker categories by sticker identifier
        /// </summary>
        /// <param name="stickerId">Sticker identifier</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>IList<StickerCategory></returns>
        public virtual IList<StickerCategory> GetStickerCategoriesByStickerId(int stickerId, bool showHidden = false)
        {
            // Id 0 returns a new empty list; any other id loads every category mapping row for the
            // sticker.
            if (stickerId == 0)
                return new List<StickerCategory>();

            var query = from g in _stickerCategoryRepository.Table
                        where g.StickerId == stickerId
                        select g;

            // Loaded at once, so the caller gets a list, not a query.
            return query.ToList();
        }
        /// <summary>
        /// Gets a sticker category
        /// </summary>
        /// <param name="stickercategoryId"> Sticker Category identifier</param>
        /// <returns>Sticker Category</returns>
        public virtual StickerCategory GetStickerCategoryById(int stickercategoryId)
        {
            // Id 0 returns null without a database call.
            if (stickercategoryId == 0)
                return null;

            return _stickerCategoryRepository.GetById(stickercategoryId);
        }

        /// <summary>
        /// Deletes a sticker category
        /// </summary>
        /// <param name="stickerCategory">Sticker category mapping</param>
        public virtual void DeleteStickerCategory(StickerCategory stickerCategory)
        {
            // Null throws before the repository call.
            if (stickerCategory == null)
                throw new ArgumentNullException("stickerCategory");

            // Hard delete, followed by the shared cache clear and the deleted event.
            _stickerCategoryRepository.Delete(stickerCategory);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityDeleted(stickerCategory);

            return;
        }


        /// <summary>
        /// Inserts a sticker category
        /// </summary>
        /// <param name="stickerCategory">Sticker category mapping</param>
        public virtual void InsertStickerCategory(StickerCategory stickerCategory)
        {
            // Null throws before the repository call.
            if (stickerCategory == null)
                throw new ArgumentNullException("stickerCategory");

            // Insert, clear the cache, then publish the inserted event.
            _stickerCategoryRepository.Insert(stickerCategory);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityInserted(stickerCategory);

            return;
        }

        /// <summary>
        /// Updates the sticker Category mapping
        /// </summary>
        /// <param name="stickerCategory">Sticker category mapping</param>
        public virtual void UpdateStickerCategory(StickerCategory stickerCategory)
        {
            // Null throws before the repository call.
            if (stickerCategory == null)
                throw new ArgumentNullException("stickerCategory");

            // Update, clear the cache, then publish the updated event.
            _stickerCategoryRepository.Update(stickerCategory);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityUpdated(stickerCategory);

            return;
        }


        /// <summary>
        /// Gets sticker manufacturers by sticker identifier
        /// </summary>
        /// <param name="stickerId">Sticker identifier</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>IList<StickerManufacturer></returns>
        public virtual IList<StickerManufacturer> GetStickerManufacturersByStickerId(int stickerId, bool showHidden = false)
        {
            // Id 0 returns a new empty list; any other id loads every manufacturer mapping row for
            // the sticker.
            if (stickerId == 0)
                return new List<StickerManufacturer>();

            var query = from g in _stickerManufacturerRepository.Table
                        where g.StickerId == stickerId
                        select g;
            return query.ToList();
        }

        /// <summary>
        /// Gets a sticker Manufacturer
        /// </summary>
        /// <param name="stickerManufacturerId">Sticker Manufacturer identifier</param>
        /// <returns>Sticker Manufacturer</returns>
        public virtual StickerManufacturer GetStickerManufacturerById(int stickerManufacturerId)
        {
            // Id 0 returns null without a database call.
            if (stickerManufacturerId == 0)
                return null;

            return _stickerManufacturerRepository.GetById(stickerManufacturerId);
        }

        /// <summary>
        /// Deletes a sticker Manufacturer
        /// </summary>
        /// <param name="stickerManufacturer">Sticker Manufacturer mapping</param>
        public virtual void DeleteStickerManufacturer(StickerManufacturer stickerManufacturer)
        {
            // Null throws before the repository call.
            if (stickerManufacturer == null)
                throw new ArgumentNullException("stickerManufacturer");

            // Hard delete, followed by the shared cache clear and the deleted event.
            _stickerManufacturerRepository.Delete(stickerManufacturer);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityDeleted(stickerManufacturer);

            return;
        }


        /// <summary>
        /// Inserts a sticker Manufacturer
        /// </summary>
        /// <param name="stickerManufacturer">Sticker Manufacturer mapping</param>
        public virtual void InsertStickerManufacturer(StickerManufacturer stickerManufacturer)
        {
            // Null throws before the repository call.
            if (stickerManufacturer == null)
                throw new ArgumentNullException("stickerManufacturer");

            // Insert, clear the cache, then publish the inserted event.
            _stickerManufacturerRepository.Insert(stickerManufacturer);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityInserted(stickerManufacturer);

            return;
        }

        /// <summary>
        /// Updates the sticker Manufacturer mapping
        /// </summary>
        /// <param name="stickerManufacturer">Sticker Manufacturer mapping</param>
        public virtual void UpdateStickerManufacturer(StickerManufacturer stickerManufacturer)
        {
            // Null throws before the repository call.
            if (stickerManufacturer == null)
                throw new ArgumentNullException("stickerManufacturer");

            // Update, clear the cache, then publish the updated event.
            _stickerManufacturerRepository.Update(stickerManufacturer);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityUpdated(stickerManufacturer);

            return;
        }

        /// <summary>
        /// Gets sticker Conditions by sticker identifier
        /// </summary>
        /// <param name="stickerId">Sticker identifier</param>
        /// <param name="showHidden">A value indicating whether to show hidden records</param>
        /// <returns>IList<StickerCondition></returns>
        public virtual IList<StickerCondition> GetStickerConditionsByStickerId(int stickerId, bool showHidden = false)
        {
            // Id 0 returns a new empty list; any other id loads every condition row for the
            // sticker. GetStickerRecordsByProductId calls this to fill the condition cache.
            if (stickerId == 0)
                return new List<StickerCondition>();

            var query = from g in _stickerConditionRepository.Table
                        where g.StickerId == stickerId
                        select g;

            return query.ToList();
        }

        /// <summary>
        /// Gets a sticker Condition
        /// </summary>
        /// <param name="stickerConditionId">Sticker Condition identifier</param>
        /// <returns>Sticker Condition</returns>
        public virtual StickerCondition GetStickerConditionById(int stickerConditionId)
        {
            // Id 0 returns null without a database call.
            if (stickerConditionId == 0)
                return null;

            return _stickerConditionRepository.GetById(stickerConditionId);
        }

        /// <summary>
        /// Deletes a sticker Condition
        /// </summary>
        /// <param name="stickerCondition">Sticker Condition mapping</param>
        public virtual void DeleteStickerCondition(StickerCondition stickerCondition)
        {
            // Null throws before the repository call.
            if (stickerCondition == null)
                throw new ArgumentNullException("stickerCondition");

            // Removing a condition clears the whole prefix, including that sticker's cached
            // condition list, so the next product lookup no longer applies it.
            _stickerConditionRepository.Delete(stickerCondition);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityDeleted(stickerCondition);
            return;
        }


        /// <summary>
        /// Inserts a sticker Condition
        /// </summary>
        /// <param name="stickerCondition">Sticker Condition mapping</param>
        public virtual void InsertStickerCondition(StickerCondition stickerCondition)
        {
            // Null throws before the repository call.
            if (stickerCondition == null)
                throw new ArgumentNullException("stickerCondition");

            // Insert, clear the cache, then publish; the cleared condition cache is refilled on
            // the next product lookup.
            _stickerConditionRepository.Insert(stickerCondition);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityInserted(stickerCondition);
            return;
        }

        /// <summary>
        /// Updates the sticker Condition mapping
        /// </summary>
        /// <param name="stickerCondition">Sticker Condition mapping</param>
        public virtual void UpdateStickerCondition(StickerCondition stickerCondition)
        {
            // Null throws before the repository call.
            if (stickerCondition == null)
                throw new ArgumentNullException("stickerCondition");

            // Update, clear the cache, then publish the updated event.
            _stickerConditionRepository.Update(stickerCondition);

            //cache
            _cacheManager.RemoveByPrefix(STICKERS_PATTERN_KEY);

            //event notification
            _eventPublisher.EntityUpdated(stickerCondition);

            return;
        }

        /// <summary>
        /// Loads one page of products for a sticker system name. SQL Server runs the
        /// ProductLoadAllBySticker stored procedure; other providers call LoadAllProductsBySticker.
        /// Only the current customer's active roles are passed on.
        /// </summary>
        public virtual IPagedList<Product> GetAllProductsByStickerSystemName(string systemName, int storeId = 0,
            ProductSortingEnum orderBy = ProductSortingEnum.Position,
            int pageIndex = 0, int pageSize = int.MaxValue)
        {
            //customer roles
            var customerRoleIds = _workContext.CurrentCustomer.CustomerRoles.Where(cr => cr.Active).Select(cr => cr.Id).ToList();
            // Joins the role ids with commas and no trailing comma: roles 3 and 7 give "3,7", a
            // single role 5 gives "5", and no active roles give an empty string.
            var commaSeparatedCustomerRoleIds = "";
            for (int i = 0; i < customerRoleIds.Count; i++)
            {
                commaSeparatedCustomerRoleIds += customerRoleIds[i].ToString();
                if (i != customerRoleIds.Count - 1)
                {
                    commaSeparatedCustomerRoleIds += ",";
                }
            }
            // Same int.MaxValue mapping as GetAllStickerRecords, applied before either path, so
            // both receive the adjusted size.
            if (pageSize == int.MaxValue)
                pageSize = 2147483646;

            // Providers other than SQL Server get the role id list itself rather than the joined
            // string, along with the same paging values.
            if (!(_dataProvider is Nop.Data.DataProviders.MsSqlNopDataProvider))
                return LoadAllProductsBySticker(systemName, storeId, orderBy, customerRoleIds, pageIndex, pageSize);

            //prepare parameters
            var pSystemName = _dataProvider.GetParameter();
            // Each parameter is created by the data provider and given a name, value and DbType;
            // the names are what the stored procedure receives.
            pSystemName.ParameterName = "SystemName";
            pSystemName.Value = systemName;
            pSystemName.DbType = DbType.String;

            var pStoreId = _dataProvider.GetParameter();
            pStoreId.ParameterName = "StoreId";
            pStoreId.Value = storeId;
            pStoreId.DbType = DbType.Int32;

            var pOrderBy = _dataProvider.GetParameter();
            pOrderBy.ParameterName = "OrderBy";
            // The sort option is passed as its integer enum value.
            pOrderBy.Value = (int)orderBy;
            pOrderBy.DbType = DbType.Int32;


            var pCustomerRoleIds = _dataProvider.GetParameter();
            pCustomerRoleIds.ParameterName = "CustomerRoleIds";
            // The procedure receives the roles as one comma-separated string, not as a list.
            pCustomerRoleIds.Value = commaSeparatedCustomerRoleIds;
            pCustomerRoleIds.DbType = DbType.String;

            var pPageIndex = _dataProvider.GetParameter();
            pPageIndex.ParameterName = "PageIndex";
            pPageIndex.Value = pageIndex;
            pPageIndex.DbType = DbType.Int32;
            var pPageSize = _dataProvider.GetParameter();
            pPageSize.ParameterName = "PageSize";
            pPageSize.Value = pageSize;
            pPageSize.DbType = DbType.Int32;
            // Output-only parameter with no value set; the procedure fills in the total row count.
            var pTotalRecords = _dataProvider.GetParameter();
            pTotalRecords.ParameterName = "TotalRecords";
            pTotalRecords.Direction = ParameterDirection.Output;
            pTotalRecords.DbType = DbType.Int32;

            //invoke stored procedure
            var products = _dbContext.EntityFromSql<Product>("ProductLoadAllBySticker",
                pSystemName, pStoreId, pOrderBy, pCustomerRoleIds,
                pPageIndex, pPageSize, pTotalRecords).ToList();

            // Read only after ToList has consumed the result set, since ADO.NET fills output
            // parameters once the reader is finished. A DBNull value becomes 0.
            var totalRecords = pTotalRecords.Value != DBNull.Value ? Convert.ToInt32(pTotalRecords.Value) : 0;

            // The explicit total lets page counts reflect every matching product, not just the
            // rows in this page.
            return new PagedList<Product>(products, pageIndex, pageSize, totalRecords);
        }


        /// <summary>
        /// Returns the stickers to show on one product for the current customer and store. It
        /// caches the raw list per product, role set and store, then on every call drops stickers
        /// outside their date window or with a condition that fits, and orders the rest by
        /// DisplayOrder.
        /// </summary>
        public IList<StickerRecord> GetStickerRecordsByProductId(int productId, int storeId)
        {
            // Product id 0 returns a new empty list; nothing is cached or logged.
            if (productId == 0)
                return new List<StickerRecord>();

            // Collects debug lines so they are logged as one message at the end.
            var sb = new StringBuilder();

            // Only active roles count, so a role switched off changes both the cache key and the
            // procedure input.
            var customerRoleIds = _workContext.CurrentCustomer.CustomerRoles.Where(cr => cr.Active).Select(cr => cr.Id).ToList();
            // Same joining as above: roles 1 and 3 become "1,3".
            var commaSeparatedAllowedCustomerRoleIds = "";
            for (int i = 0; i < customerRoleIds.Count; i++)
            {
                commaSeparatedAllowedCustomerRoleIds += customerRoleIds[i].ToString();
                if (i != customerRoleIds.Count - 1)
                {
                    commaSeparatedAllowedCustomerRoleIds += ",";
                }
            }
            // The StringBuilder is filled only in debug mode, so normal calls skip building these
            // strings.
            if(_showDebugInfo)
                sb.AppendLine($"productId = {productId}, storeId = {storeId}, customerRoleIds = {commaSeparatedAllowedCustomerRoleIds}");

            // With product 15, roles "1,3" and store 2 the key is
            // "MelveVo.Stickers.ProductId.15.Product.1,3-2", so customers with different role sets
            // get separate entries.
            var StickerRecord_KEY = string.Format(STICKERS_BY_PRODUCT_KEY, productId, commaSeparatedAllowedCustomerRoleIds, storeId);
            // On a cache miss the delegate runs and its list is stored; later calls with the same
            // product, roles and store reuse it until a write method clears the prefix.
            var StickerRecords = _cacheManager.Get(StickerRecord_KEY, () =>
            {
                // Parameters are built inside the delegate, so they are created only on a cache
                // miss.
                var pProductId = _dataProvider.GetParameter();
                pProductId.ParameterName = "ProductId";
                pProductId.Value = productId;
                pProductId.DbType = DbType.Int32;
                var pStoreId = _dataProvider.GetParameter();
                pStoreId.ParameterName = "StoreId";
                pStoreId.Value = storeId;
                pStoreId.DbType = DbType.Int32;
                var pCustomerRoleIds = _dataProvider.GetParameter();
                pCustomerRoleIds.ParameterName = "CustomerRoleIds";
                pCustomerRoleIds.Value = commaSeparatedAllowedCustomerRoleIds;
                pCustomerRoleIds.DbType = DbType.String;
                // Starts as an empty list, so the code below always has a non-null list to loop
                // over.
                IList<StickerRecord> stickerProductRecord = new List<StickerRecord>();
                // Resolves the plugin's own context from the engine container; the stored
                // procedure runs through it rather than through _dbContext.
                var dbContext = EngineContext.Current.Resolve<StickersObjectContext>();

                // SQL Server runs ProductFilterByStickers; other providers call
                // FilterStickersByProduct with the role id list instead of the string.
                try
                {
                    stickerProductRecord = _dataProvider is Nop.Data.DataProviders.MsSqlNopDataProvider
                        ? dbContext.EntityFromSql<StickerRecord>("ProductFilterByStickers", pProductId, pStoreId, pCustomerRoleIds).ToList()
                        : FilterStickersByProduct(productId, storeId, customerRoleIds);
                }
                catch (Exception ex)
                {
                    // The error is always logged through the shop logger, whatever the debug flag
                    // says. The result becomes an empty list, which the cache then stores like any
                    // other result.
                    _logger_nop.Error(ex.Message, ex);
                    stickerProductRecord = new List<StickerRecord>();
                if (_showDebugInfo)
                    sb.AppendLine($"Error running SP  : {ex.Message}");
                }
                // Primes the condition cache for each returned sticker from its
                // StickerConditionRecords collection; an entry already present under the key is
                // kept, since Get runs the delegate only on a miss.
                foreach (StickerRecord sticker in stickerProductRecord)
                {
                    var cacheKey = string.Format(STICKERS_CONDITIONS_BY_STICKERRECORD_KEY, sticker.Id);
                    _cacheManager.Get(cacheKey, () => sticker.StickerConditionRecords.ToList(), 60);
                }


                return stickerProductRecord;
            });

            // Counts the cached list before any date or condition filtering.
            if (_showDebugInfo)
                sb.AppendLine($"Found {StickerRecords.Count()} records via SP ");

                // Dates are checked outside the cache, so a cached list stays usable as time
                // passes. A start must be strictly before now and an end strictly after now; a
                // missing bound is open, and an end exactly equal to now excludes the sticker.
                DateTime nowUtc = DateTime.UtcNow;
            var records = StickerRecords
            .Where(p => (!p.DatenStartUtc.HasValue || p.DatenStartUtc.Value < nowUtc) &&
                (!p.DatenEndUtc.HasValue || p.DatenEndUtc.Value > nowUtc)).OrderBy(o=>o.DisplayOrder)
                .ToList();
            // Counts the stickers left after the date window is applied.
            if (_showDebugInfo)
                sb.AppendLine($"Filtered by date {records.Count()} records ");

            // Loaded lazily, at most once per call, when the first condition of type 1 is met;
            // stickers without such conditions never trigger a product load.
            Product product = null;
            // Set when a condition fits; a fitting condition removes its sticker from the result.
            bool valid = false;
            //iterate all stickers related to the found products
            foreach (StickerRecord stickerRecord in records.ToList()) {
                // The same key format used when priming, so entries primed in the delegate are
                // found here.
                var recordconditionKey = string.Format(STICKERS_CONDITIONS_BY_STICKERRECORD_KEY, stickerRecord.Id);
                // Ensures the sticker's condition list is cached, querying the repository when the
                // primed entry is missing.
                _cacheManager.Get(recordconditionKey, () => GetStickerConditionsByStickerId(stickerRecord.Id).ToList(), 60);
                // Reads the list back only if the entry is set under this key.
                if (_cacheManager.IsSet(recordconditionKey))
                {
                    // The empty-list delegate runs only if the entry is gone by the time of this
                    // read.
                    var conditions = _cacheManager.Get(recordconditionKey, () => new List<StickerCondition>());
                    // Stickers with no conditions skip this block and stay in the result.
                    if (conditions.Any())
                    {
                        // Reset once per sticker, not per condition. Once a condition sets it,
                        // later conditions of the same sticker also report fit, and the repeated
                        // Remove finds nothing to remove.
                        valid = false;
                        if (_showDebugInfo)
                            sb.AppendLine($"Sticker {stickerRecord.Id} has {conditions.Count} conditions:");
                        foreach (StickerCondition condition in conditions)
                        {
                            if (_showDebugInfo)
                                sb.AppendLine($"  condition {condition.Id} :");


                            // Only ConditionTypeId 1 is evaluated here; conditions of any other
                            // type leave valid unchanged.
                            if (condition.ConditionTypeId == 1)
                            {
                                if (product == null)
                                {
                                    // Uses the product service by id; the same instance serves
                                    // every later condition in this call.
                                    product = _productService.GetProductById(productId);
                                }
                                // Property ids not listed below fall through the switch and leave
                                // valid unchanged.
                                switch (condition.ConditionPropertyId)
                                {
                                    case 7: //Sale Product
                                        // Any ConditionValueId above 0 is read as yes, and 0 or
                                        // below as no.
                                        bool yes = false;
                                        if (condition.ConditionValueId > 0)
                                            yes = true;
                                        // On sale means a special price exists and is below the
                                        // price; with price 100 and special price 80, isOnSale is
                                        // true.
                                        bool isOnSale = product.GetSpecialPrice() != null && product.Price > product.GetSpecialPrice().Value;
                                        // Operator 0 fits when the sale state differs from yes,
                                        // operator 1 when it matches; each break leaves the
                                        // switch, not the loop. With value 1, operator 1 and the
                                        // 80-of-100 product, the sticker is removed.
                                        if (condition.ConditionOperatorId == 0 && isOnSale != yes)
                                        {
                                            valid = true;
                                            break;
                                        }
                                        else if (condition.ConditionOperatorId == 1 && isOnSale == yes)
                                        {
                                            valid = true;
                                            break;
                                        }
                                        break;
                                    case 9: //Sale Product
                                        // Same yes reading as the special-price case.
                                        bool yes1 = false;
                                        if (condition.ConditionValueId > 0)
                                            yes1 = true;
                                        // Here on sale means a positive OldPrice above the price:
                                        // OldPrice 50 with price 40 is on sale, while OldPrice 0
                                        // never is.
                                        bool isOnSale1 = product.OldPrice > decimal.Zero && product.OldPrice > product.Price;
                                        // Operator 0 fits when the state differs from yes,
                                        // operator 1 when it matches.
                                        if (condition.ConditionOperatorId == 0 && isOnSale1 != yes1)
                                        {
                                            valid = true;
                                            break;
                                        }
                                        else if (condition.ConditionOperatorId == 1 && isOnSale1 == yes1)
                                        {
                                            valid = true;
                                            break;
                                        }
                                        break;
                                    case 3://Price
                                    case 4://Stock Quantity
                                    case 8://Days since added
                                    case 10://Discount percentage
                                        // Products that are not simple are marked fit without
                                        // computing a value, so these four conditions remove their
                                        // stickers.
                                        if (product.ProductType != ProductType.SimpleProduct)
                                        { 
                                            valid = true;
                                            break;
                                        }
                                        // Starts at 0 and is set by whichever branch matches the
                                        // property id.
                                        decimal value = new decimal();
                                        if (condition.ConditionPropertyId == 3)
                                            value = product.Price;
                                        if (condition.ConditionPropertyId == 8)
                                            value = (int)(DateTime.UtcNow - product.CreatedOnUtc).TotalDays;
                                        if (condition.ConditionPropertyId == 4)
                                        {
                                            // Stock comes from the product service for
                                            // stock-managed products, or from the sum of attribute
                                            // combination quantities when stock is kept per
                                            // attribute.
                                            if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
                                                value = _productService.GetTotalStockQuantity(product);
                                            else if (product.ManageInventoryMethod == ManageInventoryMethod.ManageStockByAttributes)
                                            { 
                                                value = product.ProductAttributeCombinations.Sum(p => p.StockQuantity);
                                            }
                                            else
                                            {
                                                // Products that track no stock are marked fit, and
                                                // the break leaves the switch before any comparison.
                                                valid = true;
                                                break;
                                            }
                                        }
                                        if (condition.ConditionPropertyId == 10)
                                        {
                                            decimal nonDiscountedPercentage = new decimal();
                                            // The reference price is the larger of OldPrice and
                                            // price.
                                            var compPrice = product.OldPrice > product.Price ? product.OldPrice : product.Price;
                                            var productPrice = product.Price;
                                            if (compPrice > productPrice)
                                            {
                                                // With OldPrice 120 and price 90 this gives
                                                // 30/120*100 = 25. Math.Round on decimal rounds
                                                // halves to even, so 12.5 becomes 12.
                                                nonDiscountedPercentage = Math.Round((compPrice - productPrice) / compPrice * 100);
                                            }
                                            // A positive reference price guards the divisions
                                            // below.
                                            if (compPrice > 0)
                                            {
                                                var specialPrice = product.GetSpecialPrice();
                                                // A special price counts only when positive and
                                                // below the reference; a special price of 60 against
                                                // 120 gives 50, which replaces 25.
                                                if (specialPrice.HasValue && specialPrice.Value > decimal.Zero && compPrice > specialPrice.Value)
                                                {
                                                    decimal? specialPricepercentage = Math.Round((compPrice - specialPrice.Value) / compPrice * 100);
                                                    if (specialPricepercentage > nonDiscountedPercentage)
                                                        nonDiscountedPercentage = specialPricepercentage.Value;
                                                }
                                                // Discounts are considered only when the product has
                                                // discounts applied.
                                                if (product.HasDiscountsApplied)
                                                {
                                                    foreach (Discount discount in product.AppliedDiscounts)
                                                    {
                                                        // Only percentage discounts without a coupon that
                                                        // beat the current best are considered; a 10%
                                                        // discount is ignored once the value is already 50.
                                                        if (!discount.RequiresCouponCode && discount.UsePercentage && discount.DiscountPercentage > nonDiscountedPercentage)
                                                        {
                                                            DateTime dateTime1 = DateTime.UtcNow;
                                                            // A discount whose start lies in the future is
                                                            // skipped.
                                                            if (discount.StartDateUtc.HasValue)
                                                            {
                                                                DateTime dateTime2 = DateTime.SpecifyKind(discount.StartDateUtc.Value, DateTimeKind.Utc);
                                                                if (dateTime2.CompareTo(dateTime1) > 0)
                                                                    continue;
                                                            }
                                                            // A discount whose end lies in the past is skipped.
                                                            if (discount.EndDateUtc.HasValue)
                                                            {
                                                                DateTime dateTime3 = DateTime.SpecifyKind(discount.EndDateUtc.Value, DateTimeKind.Utc);
                                                                if (dateTime3.CompareTo(dateTime1) < 0)
                                                                    continue;
                                                            }
                                                            // The highest qualifying discount wins unrounded: a
                                                            // live 60% discount replaces 50.
                                                            nonDiscountedPercentage = discount.DiscountPercentage;
                                                        }
                                                    }
                                                }
                                            }

                                            // The highest of the price, special price and discount
                                            // percentages becomes the compared value.
                                            value = nonDiscountedPercentage;
                                        }
                                        // The value is compared with ConditionValueId as a number.
                                        // Operator 0 fits when they differ, 1 when equal, and 2 to
                                        // 5 as marked; any other operator never fits. With
                                        // operator 4, value 60 and ConditionValueId 40, the
                                        // sticker is removed.
                                        if (condition.ConditionOperatorId == 0)
                                        {
                                            if (value != condition.ConditionValueId)
                                            {
                                                valid = true;
                                                break;
                                            }
                                        }
                                        else if (condition.ConditionOperatorId == 1)
                                        {
                                            if (value == condition.ConditionValueId)
                                            {
                                                valid = true;
                                                break;
                                            }
                                        }
                                        else if (condition.ConditionOperatorId == 2)//>=
                                        {
                                            if (value >= condition.ConditionValueId)
                                            {
                                                valid = true;
                                                break;
                                            }
                                        }
                                        else if (condition.ConditionOperatorId == 3)//<=
                                        {
                                            if (value <= condition.ConditionValueId)
                                            {
                                                valid = true;
                                                break;
                                            }
                                        }
                                        else if (condition.ConditionOperatorId == 4)//>
                                        {
                                            if (value > condition.ConditionValueId)
                                            {
                                                valid = true;
                                                break;
                                            }
                                        }
                                        else if (condition.ConditionOperatorId == 5)//<
                                        {
                                            if (value < condition.ConditionValueId)
                                            {
                                                valid = true;
                                                break;
                                            }
                                        }
                                        break;
                                }
                            }

                            // A fitting condition removes the sticker from the result list.
                            if (valid)
                            {
                                records.Remove(stickerRecord);
                                if (_showDebugInfo)
                                    sb.AppendLine($"  condition {condition.Id} is fit, removed from list");
                            }
                            else if (_showDebugInfo)
                                sb.AppendLine($"  condition {condition.Id} is NOT fit");
                        }
                    }
                }

            }
            // Counts what is left after all conditions are applied.
            if (_showDebugInfo)
                sb.AppendLine($"after conditions filter {records.Count()} records ");
            if (_showDebugInfo)
            {
                // The whole trace is written as one message through the plugin logger.
                LogMessage(sb.ToString());
            }
            // Returns the remaining stickers in DisplayOrder; the cached list itself is never
            // modified by these filters.
            return records;
        }



        #endregion

    }
}

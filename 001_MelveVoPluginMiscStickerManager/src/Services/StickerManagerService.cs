/*
 * Reads and writes sticker records and the rows that map a sticker to products, categories,
 * manufacturers and conditions, through the nopCommerce repository layer. Listing builds one
 * deferred query: it applies visibility, soft-delete and discount filters, joins each requested
 * mapping table, sorts, and pages it in the database. Each mapping insert or delete first loads
 * the parent sticker and then keeps its HasProducts, HasCategories, HasManufacturers or
 * HasConditions flag in step with whether mapping rows remain. Deleting a sticker only sets its
 * Deleted flag, and the list and system-name lookups leave such records out.
 */
using System.Linq.Expressions;
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Infrastructure.Cache;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Data.Extensions;

namespace MelveVo.Plugin.Misc.StickerManager.Services
{
    public class StickerManagerService : IStickerManagerService
    {
        /// <summary>
        /// Table of the sticker records themselves; the four repositories below hold mapping rows
        /// that point back to a record through StickerId.
        /// </summary>
        private readonly IRepository<StickerRecord> _stickermaprepository;
        private readonly IRepository<StickerProduct> _stickerproductrepository;
        private readonly IRepository<StickerCategory> _stickercategoryRepository;
        private readonly IRepository<StickerManufacturer> _stickermanufacturerRepository;
        private readonly IRepository<StickerCondition> _stickerconditionRepository;
        /// <summary>
        /// Used only by the system-name lookup; every other read here goes straight to the
        /// repositories.
        /// </summary>
        private readonly IStaticCacheManager _staticCacheManager;
        public StickerManagerService
            (IRepository<StickerRecord> stickermaprepository,
            IRepository<StickerProduct> stickerProductmaprepository,
            IRepository<StickerCategory> stickerCategoryMapRepository,
            IRepository<StickerManufacturer> stickerManufacturerMapRepository,
            IRepository<StickerCondition> stickerConditionMapRepository,
            IStaticCacheManager staticCacheManager)
        {
            _stickermaprepository = stickermaprepository;
            _stickerproductrepository = stickerProductmaprepository;
            _stickercategoryRepository = stickerCategoryMapRepository;
            _stickermanufacturerRepository = stickerManufacturerMapRepository;
            _stickerconditionRepository = stickerConditionMapRepository;
            _staticCacheManager = staticCacheManager;
        }

        #region StickerRecord
        /// <summary>
        /// Each id filter that is zero or less is skipped, and the filters that are set are
        /// combined with AND, so productId 4 with categoryId 9 returns only stickers mapped to
        /// both. The whole query stays an IQueryable until ToPagedListAsync, so filtering, sorting
        /// and paging run in the database.
        /// </summary>
        public virtual async Task<IPagedList<StickerRecord>> GetAllStickerRecordsAsync(int productId = 0, int categoryId = 0, int manufacturerId = 0, int discountId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false)
        {
            // An explicit int.MaxValue is lowered to the same value as the default, so both mean
            // "one page with everything".
            if (pageSize == int.MaxValue)
                pageSize = int.MaxValue - 1;

            var stickerrecords = _stickermaprepository.Table;

            // Unpublished records are returned only when the caller asks for hidden ones.
            if (!showHidden)
                stickerrecords = stickerrecords.Where(p => p.Published);

            // Soft-deleted records are always excluded, whatever showHidden says.
            stickerrecords = stickerrecords.Where(p => !p.Deleted);

            if (discountId > 0)
                stickerrecords = stickerrecords.Where(p=>p.DiscountId==discountId);

            if (productId > 0)
            {
                // The join keeps only stickers that have a product mapping row for the given
                // product, and it still selects the sticker record, so the later category and
                // manufacturer joins can build on the same query.
                stickerrecords = from sr in stickerrecords
                                 join p in _stickerproductrepository.Table on sr.Id equals p.StickerId
                                 where p.ProductId == productId
                                 select sr;
            }

            if (categoryId > 0)
            {
                stickerrecords = from sr in stickerrecords
                                 join p in _stickercategoryRepository.Table on sr.Id equals p.StickerId
                                 where p.CategoryId == categoryId
                                 select sr;
            }

            if (manufacturerId > 0)
            {
                stickerrecords = from sr in stickerrecords
                                 join p in _stickermanufacturerRepository.Table on sr.Id equals p.StickerId
                                 where p.ManufacturerId == manufacturerId
                                 select sr;
            }


            // Higher DisplayOrder comes first and Id breaks ties in ascending order: records
            // (order 5, Id 3), (order 5, Id 1) and (order 2, Id 7) come back as Id 1, Id 3, Id 7.
            // A fixed order keeps page boundaries stable between requests.
            stickerrecords = stickerrecords.OrderByDescending(p => p.DisplayOrder).ThenBy(p => p.Id);

            var stickerrecord = await stickerrecords.ToPagedListAsync(pageIndex, pageSize);


            return stickerrecord;
        }

        /// <summary>
        /// Inserts a StickerRecord details
        /// </summary>
        public virtual async Task InsertStickerRecordAsync(StickerRecord stickerRecord)
        {
            // A null record is rejected before any database call.
            if (stickerRecord == null)
                throw new ArgumentNullException(nameof(stickerRecord));

            await _stickermaprepository.InsertAsync(stickerRecord);
        }

        /// <summary>
        /// Gets a StickerRecord  by Id
        /// </summary>
        public virtual async Task<StickerRecord> GetStickerRecordByIdAsync(int stickerRecordId)
        {
            // An id of zero short-circuits to null without a query; the mapping insert and delete
            // methods pass their StickerId through here to load the parent record.
            if (stickerRecordId == 0)
                return null;
                            
            return await _stickermaprepository.GetByIdAsync(stickerRecordId, cache => default);
        }

        /// <summary>
        /// Returns the first published, non-deleted record whose SystemName matches, with the
        /// result kept in the static cache under a key built from the system name.
        /// </summary>
        public virtual async Task<StickerRecord> GetStickerRecordBySystemNameAsync(string systemName)
        {
            // The key includes systemName, so each name gets its own cache entry.
            var key = _staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.Stickers_By_SystemName_CacheKey, systemName);

            // This local function runs only when the cache has no entry for the key.
            async Task<StickerRecord> getStickerRecordAsync()
            {
                var record = await _stickermaprepository.Table.FirstOrDefaultAsync(p => p.Published && !p.Deleted && p.SystemName == systemName);

                return record;
            }

            return await _staticCacheManager.GetAsync(key, getStickerRecordAsync);
        }

        /// <summary>
        /// Update a StickerRecord details
        /// </summary>
        public virtual async Task UpdateStickerRecordAsync(StickerRecord stickerRecord)
        {
            if (stickerRecord == null)
                throw new ArgumentNullException(nameof(stickerRecord));

            await _stickermaprepository.UpdateAsync(stickerRecord);
        }

        /// <summary>
        /// Delete a StickerRecord
        /// </summary>
        public virtual async Task DeleteStickerRecordAsync(StickerRecord stickerRecord)
        {
            if (stickerRecord == null)
                throw new ArgumentNullException(nameof(stickerRecord));

            // Deletion is soft: the record stays in the table with Deleted set, and its mapping
            // rows are left as they are.
            stickerRecord.Deleted = true;

            // Saving through UpdateAsync instead of DeleteAsync is what keeps the row, and the
            // !Deleted filters in the list and system-name queries are what hide it.
            await _stickermaprepository.UpdateAsync(stickerRecord);
        }

        #endregion

        #region Sticker Products

        /// <summary>
        /// Gets a StickerProduct by sticker
        /// </summary>
        public virtual async Task<IPagedList<StickerProduct>> GetStickerProductsByStickerIdAsync(int stickerId, int pageIndex, int pageSize)
        {
            // With no sticker id an empty page is returned at once, carrying the caller's
            // pageIndex and pageSize.
            if (stickerId == 0)
                return new PagedList<StickerProduct>(new List<StickerProduct>(), pageIndex, pageSize);

            // The repository receives a query shaper that limits the rows to one sticker and pages
            // the result in the database.
            var records = await _stickerproductrepository.GetAllPagedAsync(query => from sr in query
                                                                                    where sr.StickerId == stickerId
                                                                                    select sr, pageIndex, pageSize);

            return records;
        }

        /// <summary>
        /// Gets a StickerProduct by StickerProduct mapping identifier
        /// </summary>
        /// <param name="stickerId">StickerProduct mapping identifier</param>
        public virtual async Task<StickerProduct> GetStickerProductByIdAsync(int stickerId)
        {
            // The id here is the mapping row's own Id, looked up in the product mapping table, not
            // the sticker's id.
            if (stickerId == 0)
                return null;

            var record = await _stickerproductrepository.GetByIdAsync(stickerId);

            return record;
        }

        /// <summary>
        /// Delete a StickerProduct mapping
        /// </summary>
        public virtual async Task DeleteStickerProductAsync(StickerProduct stickerProduct)
        {
            if (stickerProduct == null)
                throw new ArgumentNullException(nameof(stickerProduct));

            // The parent record is loaded before the mapping row is deleted, because the flag
            // check below needs it.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerProduct.StickerId);

            await _stickerproductrepository.DeleteAsync(stickerProduct);

            // The remaining mapping rows are counted only when the flag is currently set; if it is
            // already false there is nothing to clear.
            if (stickerRecord.HasProducts)
            {
                // This runs after the delete, so the deleted row is not counted: if a sticker had
                // two product rows and one is removed, one remains and HasProducts stays true;
                // removing the last one makes this false.
                var hasProducts = await _stickerproductrepository.Table.AnyAsync(m =>m.StickerId == stickerRecord.Id);
                if (!hasProducts)
                {
                    stickerRecord.HasProducts = false;
                    // The parent is saved only when its flag actually changes, so a delete that
                    // leaves other mappings in place writes nothing to the sticker record.
                    await UpdateStickerRecordAsync(stickerRecord);
                }
            }
        }

        /// <summary>
        /// Inserts a StickerProduct 
        /// </summary>
        public virtual async Task InsertStickerProductAsync(StickerProduct stickerProduct)
        {
            if (stickerProduct == null)
                throw new ArgumentNullException(nameof(stickerProduct));

            // The parent is loaded first so its flag can be checked once the mapping row has been
            // inserted.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerProduct.StickerId);

            await _stickerproductrepository.InsertAsync(stickerProduct);

            // The flag is set on the first mapping and the parent is only saved then; further
            // inserts for the same sticker leave the record untouched.
            if (!stickerRecord.HasProducts)
            {
                stickerRecord.HasProducts = true;
                await UpdateStickerRecordAsync(stickerRecord);
            }
        }

        #endregion

        #region Sticker Category

        /// <summary>
        /// Returns every category mapping row of one sticker in a single unpaged list, or an empty
        /// list for id zero. Hidden rows are not filtered here.
        /// </summary>
        public virtual async Task<IList<StickerCategory>> GetStickerCategoriesByStickerIdAsync(int stickerId, bool showHidden = false)
        {
            if (stickerId == 0)
                return new List<StickerCategory>();

            var stickercategories = await _stickercategoryRepository.Table.Where(m => m.StickerId == stickerId).ToListAsync();

            return stickercategories;
        }

        /// <summary>
        /// Gets a StickerCategory
        /// </summary>
        /// <param name="stickercategoryId">StickerCategory identifier</param>
        public virtual async Task<StickerCategory> GetStickerCategoryByIdAsync(int stickercategoryId)
        {
            // A zero id returns null without touching the database, the same as the other by-id
            // lookups.
            if (stickercategoryId == 0)
                return null;

            var stickercategory = await _stickercategoryRepository.GetByIdAsync(stickercategoryId);

            return stickercategory;
        }

        /// <summary>
        /// Delete a StickerCategory
        /// </summary>
        public virtual async Task DeleteStickerCategoryAsync(StickerCategory stickerCategory)
        {
            if (stickerCategory == null)
                throw new ArgumentNullException(nameof(stickerCategory));

            // Same order as the product case: load the parent, delete the row, then clear
            // HasCategories only if no category row is left for this sticker.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerCategory.StickerId);

            await _stickercategoryRepository.DeleteAsync(stickerCategory);

            if (stickerRecord.HasCategories)
            {
                // Checked after the delete, so only the rows that remain are counted.
                var hasCategories = await _stickercategoryRepository.Table.AnyAsync(m => m.StickerId == stickerRecord.Id);
                if (!hasCategories)
                {
                    stickerRecord.HasCategories = false;
                    await UpdateStickerRecordAsync(stickerRecord);
                }
            }
        }

        /// <summary>
        /// Inserts a StickerCategory
        /// </summary>
        public virtual async Task InsertStickerCategoryAsync(StickerCategory stickerCategory)
        {
            if (stickerCategory == null)
                throw new ArgumentNullException(nameof(stickerCategory));

            // The parent's HasCategories is turned on with the first category mapping and left
            // alone after that.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerCategory.StickerId);

            await _stickercategoryRepository.InsertAsync(stickerCategory);

            if (!stickerRecord.HasCategories)
            {
                stickerRecord.HasCategories = true;
                await UpdateStickerRecordAsync(stickerRecord);
            }
        }

        /// <summary>
        /// Updates the StickerCategory
        /// </summary>
        public virtual async Task UpdateStickerCategoryAsync(StickerCategory stickerCategory)
        {
            if (stickerCategory == null)
                throw new ArgumentNullException(nameof(stickerCategory));

            // Updating a mapping row changes only that row; the parent's HasCategories flag is not
            // touched.
            await _stickercategoryRepository.UpdateAsync(stickerCategory);
        }
        #endregion

        #region Sticker Manufacturer

        /// <summary>
        /// Returns all manufacturer mapping rows of one sticker, unpaged, or an empty list for id
        /// zero.
        /// </summary>
        public virtual async Task<IList<StickerManufacturer>> GetStickerManufacturersByStickerIdAsync(int stickerId, bool showHidden = false)
        {
            if (stickerId == 0)
                return new List<StickerManufacturer>();

            var stickermanufacturers = await _stickermanufacturerRepository.Table.Where(m => m.StickerId == stickerId).ToListAsync();

            return stickermanufacturers;
        }

        /// <summary>
        /// Gets a StickerManufacturer
        /// </summary>
        /// <param name="stickerManufacturerId">StickerManufacturer identifier</param>
        public virtual async Task<StickerManufacturer> GetStickerManufacturerByIdAsync(int stickerManufacturerId)
        {
            if (stickerManufacturerId == 0)
                return null;

            var stickermanufacturer = await _stickermanufacturerRepository.GetByIdAsync(stickerManufacturerId);

            return stickermanufacturer;
        }

        /// <summary>
        /// Delete a StickerManufacturer
        /// </summary>
        public virtual async Task DeleteStickerManufacturerAsync(StickerManufacturer stickerManufacturer)
        {
            if (stickerManufacturer == null)
                throw new ArgumentNullException(nameof(stickerManufacturer));

            // The parent record is loaded before the delete so HasManufacturers can be cleared
            // once the last manufacturer row is gone.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerManufacturer.StickerId);

            await _stickermanufacturerRepository.DeleteAsync(stickerManufacturer);

            if (stickerRecord.HasManufacturers)
            {
                // Runs after the delete, so a sticker with one manufacturer row left before the
                // call finds none here and gets its flag cleared.
                var hasManufacturers = await _stickermanufacturerRepository.Table.AnyAsync(m => m.StickerId == stickerRecord.Id);
                if (!hasManufacturers)
                {
                    stickerRecord.HasManufacturers = false;
                    await UpdateStickerRecordAsync(stickerRecord);
                }
            }
        }

        /// <summary>
        /// Inserts a StickerManufacturer
        /// </summary>
        public virtual async Task InsertStickerManufacturerAsync(StickerManufacturer stickerManufacturer)
        {
            if (stickerManufacturer == null)
                throw new ArgumentNullException(nameof(stickerManufacturer));

            // As with the other mappings, the parent is read first and only saved when
            // HasManufacturers goes from false to true.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerManufacturer.StickerId);

            await _stickermanufacturerRepository.InsertAsync(stickerManufacturer);

            if (!stickerRecord.HasManufacturers)
            {
                stickerRecord.HasManufacturers = true;
                await UpdateStickerRecordAsync(stickerRecord);
            }

        }
        /// <summary>
        /// Updates the StickerManufacturer
        /// </summary>
        public virtual async Task UpdateStickerManufacturerAsync(StickerManufacturer stickerManufacturer)
        {
            if (stickerManufacturer == null)
                throw new ArgumentNullException(nameof(stickerManufacturer));

            // Only the mapping row itself is updated; the parent record is not touched.
            await _stickermanufacturerRepository.UpdateAsync(stickerManufacturer);
        }

        #endregion

        #region Sticker Condition

        /// <summary>
        /// Returns all condition rows of one sticker as a list, or an empty list for id zero,
        /// without any ordering.
        /// </summary>
        public virtual async Task<IList<StickerCondition>> GetStickerConditionsByStickerIdAsync(int stickerId, bool showHidden = false)
        {
            if (stickerId == 0)
                return new List<StickerCondition>();

            var stickerconditions = await _stickerconditionRepository.Table.Where(m => m.StickerId == stickerId).ToListAsync();

            return stickerconditions;
        }

        /// <summary>
        /// Gets a StickerCondition
        /// </summary>
        /// <param name="stickerConditionId">StickerCondition identifier</param>
        public virtual async Task<StickerCondition> GetStickerConditionByIdAsync(int stickerConditionId)
        {
            if (stickerConditionId == 0)
                return null;

            var stickercondition = await _stickerconditionRepository.GetByIdAsync(stickerConditionId);

            return stickercondition;
        }

        /// <summary>
        /// Delete a StickerCondition
        /// </summary>
        /// <param name="stickerCondition">StickerCondition </param>
        public virtual async Task DeleteStickerConditionAsync(StickerCondition stickerCondition)
        {
            if (stickerCondition == null)
                throw new ArgumentNullException(nameof(stickerCondition));

            // The parent is loaded before the delete; HasConditions is then cleared only if it was
            // set and no condition row for this sticker remains.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerCondition.StickerId);

            await _stickerconditionRepository.DeleteAsync(stickerCondition);

            if (stickerRecord.HasConditions)
            {
                // Evaluated after the delete, so the removed condition is not counted.
                var hasConditions = await _stickerconditionRepository.Table.AnyAsync(m => m.StickerId == stickerRecord.Id);
                if (!hasConditions)
                {
                    stickerRecord.HasConditions = false;
                    await UpdateStickerRecordAsync(stickerRecord);
                }

            }

        }

        /// <summary>
        /// Inserts a StickerCondition
        /// </summary>
        /// <param name="stickerCondition">StickerCondition</param>
        public virtual async Task InsertStickerConditionAsync(StickerCondition stickerCondition)
        {
            if (stickerCondition == null)
                throw new ArgumentNullException(nameof(stickerCondition));

            // The first condition added to a sticker turns HasConditions on and saves the parent;
            // later ones leave it as it is.
            var stickerRecord = await GetStickerRecordByIdAsync(stickerCondition.StickerId);

            await _stickerconditionRepository.InsertAsync(stickerCondition);

            if (!stickerRecord.HasConditions)
            {
                stickerRecord.HasConditions = true;
                await UpdateStickerRecordAsync(stickerRecord);
            }

        }

        /// <summary>
        /// Updates the StickerCondion
        /// </summary>
        /// <param name="stickerCondition">StickerCondition</param>
        public virtual async Task UpdateStickerConditionAsync(StickerCondition stickerCondition)
        {
            if (stickerCondition == null)
                throw new ArgumentNullException(nameof(stickerCondition));

            // Saves the condition row alone; the parent record and its HasConditions flag stay as
            // they are.
            await _stickerconditionRepository.UpdateAsync(stickerCondition);
        }

        #endregion
    }
}

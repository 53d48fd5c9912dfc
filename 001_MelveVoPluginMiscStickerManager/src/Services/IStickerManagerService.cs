/*
 * CRUD contract for sticker records and their four kinds of child link: products, categories,
 * manufacturers and conditions. Each child link is fetched either by the owning sticker's id or by
 * its own id. Records can also be looked up by system name and listed with optional product,
 * category, manufacturer and discount filters.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using Nop.Core;

namespace MelveVo.Plugin.Misc.StickerManager.Services
{
    public interface IStickerManagerService
    {
        /// <summary>
        /// With the defaults, pageIndex 0 and pageSize int.MaxValue - 1 request the whole result as
        /// a single page, and showHidden stays false unless the caller opts in.
        /// </summary>
        Task<IPagedList<StickerRecord>> GetAllStickerRecordsAsync(int productId = 0, int categoryId = 0, int manufacturerId = 0,
            int discountId = 0, int pageIndex = 0, int pageSize = int.MaxValue - 1, bool showHidden = false);
        Task InsertStickerRecordAsync(StickerRecord sticker);
        Task<StickerRecord> GetStickerRecordByIdAsync(int stickerRecordId);
        Task<StickerRecord> GetStickerRecordBySystemNameAsync(string systemName);
        Task UpdateStickerRecordAsync(StickerRecord stickerRecord);
        Task DeleteStickerRecordAsync(StickerRecord stickerRecord);

        /// <summary>
        /// Sticker products are the only child links fetched as a paged list, with paging arguments
        /// required; categories, manufacturers and conditions come back as full lists with a
        /// showHidden flag.
        /// </summary>
        Task<IPagedList<StickerProduct>> GetStickerProductsByStickerIdAsync(int stickerId, int pageIndex, int pageSize);
        Task<StickerProduct> GetStickerProductByIdAsync(int stickerProductId);
        Task DeleteStickerProductAsync(StickerProduct stickerProduct);
        /// <summary>
        /// No update member exists for StickerProduct, only insert and delete.
        /// </summary>
        Task InsertStickerProductAsync(StickerProduct stickerProduct);
        Task<IList<StickerCategory>> GetStickerCategoriesByStickerIdAsync(int stickerId, bool showHidden = false);
        Task<StickerCategory> GetStickerCategoryByIdAsync(int stickerCategoryId);
        Task DeleteStickerCategoryAsync(StickerCategory stickerCategory);
        Task InsertStickerCategoryAsync(StickerCategory stickerCategory);
        Task UpdateStickerCategoryAsync(StickerCategory stickerCategory);
        Task<IList<StickerManufacturer>> GetStickerManufacturersByStickerIdAsync(int stickerId, bool showHidden = false);
        Task<StickerManufacturer> GetStickerManufacturerByIdAsync(int stickerManufacturerId);
        Task DeleteStickerManufacturerAsync(StickerManufacturer stickerManufacturer);
        Task InsertStickerManufacturerAsync(StickerManufacturer stickerManufacturer);
        Task UpdateStickerManufacturerAsync(StickerManufacturer stickerManufacturer);
        Task<IList<StickerCondition>> GetStickerConditionsByStickerIdAsync(int stickerId, bool showHidden = false);
        Task<StickerCondition> GetStickerConditionByIdAsync(int stickerConditionId);
        Task DeleteStickerConditionAsync(StickerCondition stickerCondition);
        Task InsertStickerConditionAsync(StickerCondition stickerCondition);
        Task UpdateStickerConditionAsync(StickerCondition stickerCondition);
    }
}

/*
 * Sticker data operations fall into three kinds: paged queries for sticker records, lookups and
 * changes for the rows that map stickers to products, categories, manufacturers and conditions,
 * and two storefront-facing queries. Those queries find the products for a sticker system name and
 * the stickers for a product in a store. Product mappings can only be inserted and deleted, while
 * category, manufacturer and condition mappings can also be updated. Paging methods return
 * IPagedList.
 */
using System.Collections.Generic;
using MelveVo.Plugin.Misc.Stickers.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace MelveVo.Plugin.Misc.Stickers.Services
{
    /// <summary>
    /// Sticker service
    /// </summary>
    public partial interface IStickerService
    {
        /// <summary>
        /// The default page size, 2147483646, is one below int.MaxValue.
        /// GetAllProductsByStickerSystemName uses int.MaxValue itself.
        /// </summary>
        IPagedList<StickerRecord> GetAllStickerRecords(int productId = 0, int categoryId = 0, int manufacturerId = 0, int discountId = 0,
            int pageIndex = 0, int pageSize = 2147483646, bool showHidden = false);
        void InsertStickerRecord(StickerRecord stickerRecord);
        StickerRecord GetStickerRecordById(int stickerRecordId);
        void UpdateStickerRecord(StickerRecord stickerRecord);
        void DeleteStickerRecord(StickerRecord stickerRecord);

        IPagedList<StickerProduct> GetStickerProductsByStickerId(int stickerId, int pageIndex, int pageSize);
        StickerProduct GetStickerProductById(int stickerId);
        void DeleteStickerProduct(StickerProduct stickerProduct);
        void InsertStickerProduct(StickerProduct stickerProduct);

        /// <summary>
        /// showHidden defaults to false for each of the three by-sticker list methods here.
        /// </summary>
        IList<StickerCategory> GetStickerCategoriesByStickerId(int stickerId, bool showHidden = false);
        StickerCategory GetStickerCategoryById(int stickercategoryId);
        void DeleteStickerCategory(StickerCategory stickerCategory);
        void InsertStickerCategory(StickerCategory stickerCategory);
        void UpdateStickerCategory(StickerCategory stickerCategory);

        IList<StickerManufacturer> GetStickerManufacturersByStickerId(int stickerId, bool showHidden = false);
        StickerManufacturer GetStickerManufacturerById(int stickerManufacturerId);
        void DeleteStickerManufacturer(StickerManufacturer stickerManufacturer);
        void InsertStickerManufacturer(StickerManufacturer stickerManufacturer);
        void UpdateStickerManufacturer(StickerManufacturer stickerManufacturer);

        IList<StickerCondition> GetStickerConditionsByStickerId(int stickerId, bool showHidden = false);
        StickerCondition GetStickerConditionById(int stickerConditionId);
        void DeleteStickerCondition(StickerCondition stickerCondition);
        void InsertStickerCondition(StickerCondition stickerCondition);
        void UpdateStickerCondition(StickerCondition stickerCondition);

        /// <summary>
        /// Results are ordered by ProductSortingEnum, with Position as the default.
        /// </summary>
        IPagedList<Product> GetAllProductsByStickerSystemName(string systemName, int storeId = 0,
            ProductSortingEnum orderBy = ProductSortingEnum.Position, int pageIndex = 0, int pageSize = int.MaxValue);
        /// <summary>
        /// Returns a plain list, not a page, of the sticker records tied to a product in a store.
        /// </summary>
        IList<StickerRecord> GetStickerRecordsByProductId(int productId, int storeId);
    }
}

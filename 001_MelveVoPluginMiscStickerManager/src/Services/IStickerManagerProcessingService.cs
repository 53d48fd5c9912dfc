/*
 * Query contract for which stickers apply where: products carrying a given sticker in a store,
 * stickers for one product, and stickers for the home page. The first filters by store, and the
 * last two by store id and customer role ids.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;

namespace MelveVo.Plugin.Misc.StickerManager.Services
{
    public interface IStickerManagerProcessingService
    {
        Task<IPagedList<Product>> GetAllProductsByStickerSystemNameAsync(StickerRecord stickerRecord, Store store,
            ProductSortingEnum orderBy = ProductSortingEnum.Position,
            int pageIndex = 0,
            int pageSize = int.MaxValue);
        Task<IList<StickerRecord>> GetStickerRecordsByProductIdAsync(int productId, int storeId, int[] allowedCustomerRolesIds, decimal price);
        Task<IList<StickerRecord>> GetStickerRecordsForHomePageAsync(int storeId, int[] allowedCustomerRolesIds);
    }
}

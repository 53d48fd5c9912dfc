/*
 * Storefront-side factory contract: it builds a product's sticker block, the top menu model, and
 * the catalog models for a sticker shown as a virtual category, the last two from a sticker record
 * plus a catalog products command.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Models;
using Nop.Web.Models.Catalog;

namespace MelveVo.Plugin.Misc.StickerManager.Factories
{
    public interface IStickerBlockModelFactory
    {
        Task<StickerBlockModel> PrepareStickerBlockModelAsync(int productId, decimal price);
        Task<StickerTopMenuModel> PrepareStickerTopMenuModelAsync();
        Task<VirtualCategoryModel> PrepareVirtualCategoryModelAsync(StickerRecord stickerRecord, CatalogProductsCommand command);
        Task<CatalogProductsModel> PrepareCategoryProductsModelAsync(StickerRecord stickerRecord, CatalogProductsCommand command);
    }
}

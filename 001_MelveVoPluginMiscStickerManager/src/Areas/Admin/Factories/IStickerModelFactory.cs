/*
 * Declares the admin-side model factory contract: each method takes a search model or an entity
 * and asynchronously returns a filled view model or list model for stickers and their linked
 * products, categories, manufacturers, conditions and picture gallery files.
 */
using MelveVo.Plugin.Misc.StickerManager.Domain;
using MelveVo.Plugin.Misc.StickerManager.Models.Admin;

namespace MelveVo.Plugin.Misc.StickerManager.Areas.Admin.Factories
{
    public interface IStickerModelFactory
    {
        Task<StickerSearchModel> PrepareStickerSearchModelAsync(StickerSearchModel searchModel);
        Task<StickerListModel> PrepareStickerListModelAsync(StickerSearchModel searchModel);
        Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel);
        /// <summary>
        /// Overload of the list method above; the argument type, a TabContentSearchModel rather
        /// than a StickerSearchModel, decides which one the compiler calls.
        /// </summary>
        Task<StickerListModel> PrepareStickerListModelAsync(TabContentSearchModel searchModel);
        Task<StickerRecordModel> PrepareStickerRecordModelAsync(StickerRecordModel model, StickerRecord stickerRecord, bool excludeProperties = false);
        Task<StickerProductListModel> PrepareStickerProductListModelAsync(StickerProductSearchModel searchModel);
        Task<StickerCategoryListModel> PrepareStickerCategoryListModelAsync(StickerCategorySearchModel searchModel);
        Task<StickerManufacturerListModel> PrepareStickerManufacturerListModelAsync(StickerManufacturerSearchModel searchModel);
        Task<StickerConditionListModel> PrepareStickerConditionListModelAsync(StickerConditionSearchModel searchModel);
        Task<StickerConditionPopUpModel> PrepareStickerConditionPopUpModelAsync(StickerConditionPopUpModel model, StickerCondition stickerCondition);
        Task<PictureGaleryFileListModel> PreparePictureGaleryFileListModelAsync(PictureGaleryFileSearchModel searchModel);

        /// <summary>
        /// The only synchronous member, and it returns a plain string rather than a model.
        /// </summary>
        string GetPictureGalery();
    }
}

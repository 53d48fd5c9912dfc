using MelveVo.Plugin.Misc.Stickers.Domain;
using MelveVo.Plugin.Misc.Stickers.Models.Admin;

namespace MelveVo.Plugin.Misc.Stickers.Areas.Admin.Factories
{
    /// <summary>
    /// Prepares the admin models of the stickers
    /// </summary>
    public partial interface IStickerModelFactory
    {
        StickerSearchModel PrepareStickerSearchModel(StickerSearchModel searchModel);
        StickerListModel PrepareStickerListModel(StickerSearchModel searchModel);
        StickerListModel PrepareStickerListModel(TabContentModel searchModel);
        StickerRecordModel PrepareStickerRecordModel(StickerRecordModel model, StickerRecord stickerRecord, bool excludeProperties);
        StickerProductListModel PrepareStickerProductListModel(StickerProductSearchModel searchModel);
        StickerCategoryListModel PrepareStickerCategoryListModel(StickerCategorySearchModel searchModel);
        StickerManufacturerListModel PrepareStickerManufacturerListModel(StickerManufacturerSearchModel searchModel);
        StickerConditionListModel PrepareStickerConditionListModel(StickerConditionSearchModel searchModel);
        StickerConditionPopUpModel PrepareStickerConditionPopUpModel(StickerConditionPopUpModel model, StickerCondition stickerCondition);
        PictureGaleryFileListModel PreparePictureGaleryFileListModel(PictureGaleryFileSearchModel searchModel);
        string GetPictureGalery();
    }
}

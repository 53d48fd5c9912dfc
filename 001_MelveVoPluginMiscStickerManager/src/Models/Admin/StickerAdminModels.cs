/*
 * Holds the admin view models of a sticker. Search models carry the sticker id to page its mapped
 * products, categories, manufacturers and conditions, and each search has a paged list model and a
 * row model. A pop-up model edits one condition, and two models describe the picture gallery's
 * files. The display-name attributes bind the field labels to locale resource keys.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin
{
    public record StickerListModel : BasePagedListModel<StickerRecordModel>;

    /// <summary>
    /// Filter of the sticker's product grid. StickerId picks whose mappings are paged, and the page
    /// size and index come from the base search model.
    /// </summary>
    public record StickerProductSearchModel : BaseSearchModel
    {
        public int StickerId { get; set; }
    }

    public record StickerProductListModel : BasePagedListModel<StickerProductModel>;

    /// <summary>
    /// One product row. ProductId names the product, apart from the Id the base entity model
    /// carries, and ProductName and Published are the values shown for it.
    /// </summary>
    public record StickerProductModel : BaseNopEntityModel
    {
        public int StickerId { get; set; }
        public int ProductId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Product")]
        public string ProductName { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Published")]
        public bool Published { get; set; }
    }

    public record StickerCategorySearchModel : BaseSearchModel
    {
        public int StickerId { get; set; }
    }

    public record StickerCategoryListModel : BasePagedListModel<StickerCategoryModel>;

    /// <summary>
    /// Category and manufacturer rows follow the product row's shape: the mapped entity's id, its
    /// display name, the owning StickerId and a published flag.
    /// </summary>
    public record StickerCategoryModel : BaseNopEntityModel
    {
        public int CategoryId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Category")]
        public string Category { get; set; }
        public int StickerId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Published")]
        public bool Published { get; set; }
    }

    public record StickerManufacturerSearchModel : BaseSearchModel
    {
        public int StickerId { get; set; }
    }

    public record StickerManufacturerListModel : BasePagedListModel<StickerManufacturerModel>;

    public record StickerManufacturerModel : BaseNopEntityModel
    {
        public int ManufacturerId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Manufacturer")]
        public string Manufacturer { get; set; }
        public int StickerId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Published")]
        public bool Published { get; set; }
    }

    public record StickerConditionSearchModel : BaseSearchModel
    {
        public int StickerId { get; set; }
    }

    public record StickerConditionListModel : BasePagedListModel<StickerConditionModel>;

    /// <summary>
    /// One condition row. Each part of the test is kept twice, as the stored id and as the text
    /// shown in the grid, and ConditionGroupId travels with the row.
    /// </summary>
    public record StickerConditionModel : BaseNopEntityModel
    {
        public int StickerId { get; set; }
        public int ConditionGroupId { get; set; }
        public int ConditionTypeId { get; set; }
        public string ConditionType { get; set; }
        public int ConditionPropertyId { get; set; }
        public string ConditionProperty { get; set; }
        public int ConditionOperatorId { get; set; }
        public string ConditionOperator { get; set; }
        public int ConditionValueId { get; set; }
        public string ConditionValue { get; set; }
    }

    public record StickerConditionPopUpModel : BaseNopEntityModel
    {
        /// <summary>
        /// Starts every select list empty, so a freshly built model never holds a null list and a
        /// view can bind to it before any items are added.
        /// </summary>
        public StickerConditionPopUpModel()
        {
            AvailableConditionTypes = new List<SelectListItem>();
            AvailableConditionProperties = new List<SelectListItem>();
            AvailableConditionOperators = new List<SelectListItem>();
            AvailableConditionValues = new List<SelectListItem>();
        }

        public int StickerId { get; set; }
        public int ConditionGroupId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.ConditionType")]
        public int ConditionTypeId { get; set; }
        public IList<SelectListItem> AvailableConditionTypes { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.ConditionProperty")]
        public int ConditionPropertyId { get; set; }
        public IList<SelectListItem> AvailableConditionProperties { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.ConditionOperator")]
        public int ConditionOperatorId { get; set; }
        public IList<SelectListItem> AvailableConditionOperators { get; set; }
        /// <summary>
        /// ConditionValueId with its list and the text ConditionValue carry the same label key, so
        /// either can be shown as the condition's value field; ConditionValueComboBox travels
        /// alongside them.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.ConditionValue")]
        public int ConditionValueId { get; set; }
        public IList<SelectListItem> AvailableConditionValues { get; set; }
        public bool ConditionValueComboBox { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.ConditionValue")]
        public string ConditionValue { get; set; }
    }

    public record PictureGaleryFileSearchModel : BaseSearchModel
    {
        public int StickerId { get; set; }
    }

    /// <summary>
    /// A gallery file row. Name and Size are both text for the grid, and PictureUrl is the address
    /// the picture is loaded from.
    /// </summary>
    public record PictureGaleryFileModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.PictureName")]
        public string Name { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.PictureSize")]
        public string Size { get; set; }
        public string PictureUrl { get; set; }
    }
}

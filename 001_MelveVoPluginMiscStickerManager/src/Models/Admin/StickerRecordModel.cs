/*
 * Admin view model for creating and editing one sticker record, exchanged between controller and
 * Razor views and bound back from posted forms. Scalar fields hold the sticker's own settings, and
 * each chosen id is paired with a SelectListItem list that fills its dropdown or multi-select.
 * Implementing the ACL, store-mapping and localization interfaces lets the model carry selected
 * customer roles, stores and per-language values. Nested search and add models serve the sub-forms
 * shown on the same page.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin;

/// <summary>
/// Represents a Sticker Record model.
/// </summary>
public record StickerRecordModel : BaseNopEntityModel, IAclSupportedModel, IStoreMappingSupportedModel,
    ILocalizedModel<StickerRecordLocalizedModel>
{
    #region Ctor

    /// <summary>
    /// Every collection and nested model starts as an empty instance, so a model created by model
    /// binding or before preparation still gives views non-null lists to iterate and nested objects
    /// to bind into.
    /// </summary>
    public StickerRecordModel()
    {
        // Because these properties are typed IList<T>, each empty collection expression creates an
        // empty List<T>, which callers can add to later.
        AvailableAlignmentTypes = [];
        AvailableDiscounts= [];
        Locales = [];
        SelectedCustomerRoleIds = [];
        AvailableCustomerRoles = [];
        SelectedStoreIds = [];
        AvailableStores = [];
        // Nested models are created here so that their properties can bind from the form without a
        // null check, even when the grid or sub-form on the page is never used.
        StickerSearchModel = new StickerSearchModel();
        PictureGaleryFileSearchModel = new PictureGaleryFileSearchModel();
        AddStickerCategory = new StickerCategoryModel();
        AddStickerManufacturer = new StickerManufacturerModel();
        AddStickerCondition = new StickerConditionModel();
        AvailableCategories = [];
        AvailableManufacturers = [];
    }

    #endregion

    #region Properties
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Published")]
    public bool Published { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.SystemName")]
    public string SystemName { get; set; }

    /// <summary>
    /// Only the integer id is stored and posted back; its allowed values and their labels come from
    /// whatever fills AvailableAlignmentTypes.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.AlignmentType")]
    public int AlignmentTypeId { get; set; }
    public IList<SelectListItem> AvailableAlignmentTypes { get; set; }

    /// <summary>
    /// Like AlignmentTypeId, this is a bare id whose options come from AvailableDiscounts; nothing
    /// here checks that the id appears in that list.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Discount")]
    public int DiscountId { get; set; }
    public IList<SelectListItem> AvailableDiscounts { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.LastSticker")]
    public bool LastSticker { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Description")]
    public string Description { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.MetaKeywords")]
    public string MetaKeywords { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.MetaDescription")]
    public string MetaDescription { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.MetaTitle")]
    public string MetaTitle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.AdminComment")]
    public string AdminComment { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.IncludeInTopMenu")]
    public bool IncludeInTopMenu { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.TopMenuName")]
    public string TopMenuName { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.TopMenuDisplayOrder")]
    public int TopMenuDisplayOrder { get; set; }

    /// <summary>
    /// Nullable, so an empty date field binds to null instead of failing; the DateTimeNullable UI
    /// hint picks the editor template that allows a blank value.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.DatenStartUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? DatenStartUtc { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.DatenEndUtc")]
    [UIHint("DateTimeNullable")]
    public DateTime? DatenEndUtc { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    /// <summary>
    /// The Picture UI hint renders a picture editor, and only the resulting picture id is kept in
    /// the model.
    /// </summary>
    [UIHint("Picture")]
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.Picture")]
    public int PictureId { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.BigPictureWidth")]
    public int BigPictureWidth { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.SmallPictureWidth")]
    public int SmallPictureWidth { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.BigPictureCssStyle")]
    public string BigPictureCssStyle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.SmallPictureCssStyle")]
    public string SmallPictureCssStyle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.BigPictureCssClass")]
    public string BigPictureCssClass { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.SmallPictureCssClass")]
    public string SmallPictureCssClass { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.TextMessage")]
    public string TextMessage { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.TextCssStyle")]
    public string TextCssStyle { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.TextCssClass")]
    public string TextCssClass { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.FontSize")]
    public int FontSize { get; set; }

    /// <summary>
    /// Posted back as a list of role ids from the multi-select, with options taken from
    /// AvailableCustomerRoles; this pair supports the IAclSupportedModel contract.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.AclCustomerRoles")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedCustomerRoleIds { get; set; }
    public IList<SelectListItem> AvailableCustomerRoles { get; set; }

    /// <summary>
    /// Same pattern as the role ids, for the IStoreMappingSupportedModel contract, with options
    /// taken from AvailableStores.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.StickerManager.StickerRecord.Fields.LimitedToStores")]
    [UIHint("MultiSelect")]
    public IList<int> SelectedStoreIds { get; set; }
    public IList<SelectListItem> AvailableStores { get; set; }

    /// <summary>
    /// Holds the per-language values required by ILocalizedModel; it starts empty until entries are
    /// added.
    /// </summary>
    public IList<StickerRecordLocalizedModel> Locales { get; set; }
    #endregion

    #region Category

    /// <summary>
    /// Has no display-name attribute, so no localized label is attached to it on this model.
    /// </summary>
    public string Stores { get; set; }
    /// <summary>
    /// These counts are separate fields, and nothing in this model keeps them equal to the lengths
    /// of AvailableCategories or AvailableManufacturers.
    /// </summary>
    public int NumberOfAvailableCategories { get; set; }
    public int NumberOfAvailableManufacturers { get; set; }
    public StickerSearchModel StickerSearchModel { get; set; }
    public PictureGaleryFileSearchModel PictureGaleryFileSearchModel { get; set; }
    /// <summary>
    /// These Add models back the forms that attach a category, manufacturer or condition, and they
    /// are separate from this record's own fields.
    /// </summary>
    public StickerCategoryModel AddStickerCategory { get; set; }
    public StickerManufacturerModel AddStickerManufacturer { get; set; }
    public StickerConditionModel AddStickerCondition { get; set; }
    public IList<SelectListItem> AvailableCategories { get; set; }
    public IList<SelectListItem> AvailableManufacturers { get; set; }

    #endregion
}

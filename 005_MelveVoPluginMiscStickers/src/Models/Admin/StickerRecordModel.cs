/*
 * Backs the admin form for creating or editing a sticker. It carries publishing, alignment,
 * discount and ordering settings, an optional UTC display window, a picture with separate big and
 * small widths and CSS, a text message with its own styling, and customer-role and store
 * restrictions. Each id chosen from a dropdown has its options in a matching Available list.
 * Per-language text goes in Locales. StickerValidator checks the system name and both picture
 * widths before the form is accepted, and the nested AddStickerModel carries requests to attach
 * chosen stickers to an entity.
 */
using Nop.Web.Framework;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using Microsoft.AspNetCore.Mvc.Rendering;

using System;

using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record StickerRecordModel : BaseNopEntityModel, IAclSupportedModel, IStoreMappingSupportedModel, ILocalizedModel<StickerRecordLocalizedModel>

    {

        /// <summary>
        /// Starts every collection empty rather than null, so form rendering and model binding can
        /// read the lists or add to them directly.
        /// </summary>
        public StickerRecordModel()

        {

            AvailableAlignmentTypes = new List<SelectListItem>();

            AvailableDiscounts = new List<SelectListItem>();

            Locales = new List<StickerRecordLocalizedModel>();

            SelectedCustomerRoleIds = new List<int>();

            AvailableCustomerRoles = new List<SelectListItem>();

            SelectedStoreIds = new List<int>();

            AvailableStores = new List<SelectListItem>();

        }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.Published")]

        public bool Published { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.SystemName")]

        public string SystemName { get; set; }

        /// <summary>
        /// The chosen alignment is stored as an int id, and AvailableAlignmentTypes holds the
        /// choices offered for it.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.AlignmentType")]

        public int AlignmentTypeId { get; set; }

        public IList<SelectListItem> AvailableAlignmentTypes { get; set; }

        /// <summary>
        /// The discount is picked by id from AvailableDiscounts; as an int it reads 0 when nothing
        /// has been set.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.Discount")]

        public int DiscountId { get; set; }

        public IList<SelectListItem> AvailableDiscounts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.LastSticker")]

        public bool LastSticker { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.Name")]

        public string Name { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.Description")]

        public string Description { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.MetaKeywords")]

        public string MetaKeywords { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.MetaDescription")]

        public string MetaDescription { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.MetaTitle")]

        public string MetaTitle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.AdminComment")]

        public string AdminComment { get; set; }

        /// <summary>
        /// The optional start and end of the display window are in UTC; the DateTimeNullable hint
        /// lets the editor leave either one blank, and a blank field is null.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.DatenStartUtc")]

        [UIHint("DateTimeNullable")]

        public DateTime? DatenStartUtc { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.DatenEndUtc")]

        [UIHint("DateTimeNullable")]

        public DateTime? DatenEndUtc { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.DisplayOrder")]

        public int DisplayOrder { get; set; }

        /// <summary>
        /// The Picture hint renders nopCommerce's picture upload editor, and the property stores
        /// the chosen picture's id.
        /// </summary>
        [UIHint("Picture")]

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.Picture")]

        public int PictureId { get; set; }

        /// <summary>
        /// Widths for the two image sizes; StickerValidator requires each one to be zero or more,
        /// so a width of -1 fails while 0 passes.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.BigPictureWidth")]

        public int BigPictureWidth { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.SmallPictureWidth")]

        public int SmallPictureWidth { get; set; }

        /// <summary>
        /// The CSS style and class strings for each image size and for the text are free text; no
        /// validation rule covers them.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.BigPictureCssStyle")]

        public string BigPictureCssStyle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.SmallPictureCssStyle")]

        public string SmallPictureCssStyle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.BigPictureCssClass")]

        public string BigPictureCssClass { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.SmallPictureCssClass")]

        public string SmallPictureCssClass { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.TextMessage")]

        public string TextMessage { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.TextCssStyle")]

        public string TextCssStyle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.TextCssClass")]

        public string TextCssClass { get; set; }

        /// <summary>
        /// No range rule applies to FontSize, unlike the picture widths.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.FontSize")]

        public int FontSize { get; set; }



        #region Acl

        /// <summary>
        /// The MultiSelect hint binds several chosen role ids at once, and AvailableCustomerRoles
        /// supplies the options.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.AclCustomerRoles")]

        [UIHint("MultiSelect")]

        public IList<int> SelectedCustomerRoleIds { get; set; }

        public IList<SelectListItem> AvailableCustomerRoles { get; set; }

        #endregion



        #region Store mapping

        /// <summary>
        /// The MultiSelect hint binds several store ids at once, and AvailableStores supplies the
        /// options.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerRecord.Fields.LimitedToStores")]

        [UIHint("MultiSelect")]

        public IList<int> SelectedStoreIds { get; set; }

        public IList<SelectListItem> AvailableStores { get; set; }

        #endregion



        /// <summary>
        /// Holds one entry for each language through ILocalizedModel; the untranslated values live
        /// in the fields above.
        /// </summary>
        public IList<StickerRecordLocalizedModel> Locales { get; set; }

        /// <summary>
        /// Stores is plain text, kept apart from the id list in SelectedStoreIds.
        /// </summary>
        public string Stores { get; set; }

        /// <summary>
        /// These are plain counts, with no matching option list in this model.
        /// </summary>
        public int NumberOfAvailableCategories { get; set; }

        public int NumberOfAvailableManufacturers { get; set; }



        #region Nested classes

        /// <summary>
        /// Pairs an entity, given by a group string and an id, with the array of chosen sticker
        /// ids. Unlike the outer model's lists, the array is not initialised, so it stays null
        /// until it is bound.
        /// </summary>
        public record AddStickerModel : BaseNopModel

        {

            public string EntityGroup { get; set; }

            public int EntityId { get; set; }

            public int[] SelectedStickerIds { get; set; }

        }

        #endregion

    }

}

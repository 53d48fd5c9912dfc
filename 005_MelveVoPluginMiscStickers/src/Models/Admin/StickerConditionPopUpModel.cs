/*
 * Backs the pop-up form for editing one condition of a sticker. Type, property and operator are
 * each chosen by id from their own select list. The value has both a list-backed id and a
 * free-text string, with a boolean flag next to them. The constructor starts every option list
 * empty, so a view can add items or render them without null checks.
 */
using Nop.Web.Framework;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using Microsoft.AspNetCore.Mvc.Rendering;

using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record StickerConditionPopUpModel : BaseNopEntityModel

    {

        public StickerConditionPopUpModel()

        {

            AvailableConditionTypes = new List<SelectListItem>();

            AvailableConditionProperties = new List<SelectListItem>();

            AvailableConditionOperators = new List<SelectListItem>();

            AvailableConditionValues = new List<SelectListItem>();

        }

        public int StickerId { get; set; }

        public int ConditionGroupId { get; set; }



        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerCondition.Fields.ConditionType")]

        public int ConditionTypeId { get; set; }



        /// <summary>
        /// Options for ConditionTypeId; each Available list pairs with the id property just above
        /// it.
        /// </summary>
        public IList<SelectListItem> AvailableConditionTypes { get; set; }



        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerCondition.Fields.ConditionProperty")]

        public int ConditionPropertyId { get; set; }



        public IList<SelectListItem> AvailableConditionProperties { get; set; }



        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerCondition.Fields.ConditionOperator")]

        public int ConditionOperatorId { get; set; }



        public IList<SelectListItem> AvailableConditionOperators { get; set; }



        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerCondition.Fields.ConditionValueId")]

        public int ConditionValueId { get; set; }



        public IList<SelectListItem> AvailableConditionValues { get; set; }



        public bool ConditionValueComboBox { get; set; }



        /// <summary>
        /// Shares its display label key with ConditionValueId, so both value inputs show the same
        /// caption.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.StickerCondition.Fields.ConditionValueId")]

        public string ConditionValue { get; set; }

    }

}

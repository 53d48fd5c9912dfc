/*
 * Flattens one sticker condition for grid display. Type, property, operator and value each appear
 * as a numeric id paired with its display text, and a group id sits alongside the owning sticker
 * id.
 */
using Nop.Web.Framework;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using Microsoft.AspNetCore.Mvc.Rendering;


using System.ComponentModel.DataAnnotations;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{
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

}

/*
 * Represents one link between a sticker and a catalog category in an admin grid, carrying both
 * ids, the category's display name and a published flag.
 */
using Nop.Web.Framework;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using Microsoft.AspNetCore.Mvc.Rendering;


using System.ComponentModel.DataAnnotations;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{
    public record StickerCategoryModel : BaseNopEntityModel

    {

        public int CategoryId { get; set; }

        /// <summary>
        /// The label reuses the core catalog category resource key.
        /// </summary>
        [NopResourceDisplayName("Admin.Catalog.Categories.Fields.Name")]

        public string Category { get; set; }

        public int StickerId { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Categories.Fields.Published")]

        public bool Published { get; set; }

    }

}

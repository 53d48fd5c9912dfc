/*
 * Represents one link between a sticker and a product in an admin grid, with both ids, the
 * product's name and a published flag.
 */
using Nop.Web.Framework;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using Microsoft.AspNetCore.Mvc.Rendering;


using System.ComponentModel.DataAnnotations;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{
    public record StickerProductModel : BaseNopEntityModel

    {

        public int StickerId { get; set; }

        public int ProductId { get; set; }

        /// <summary>
        /// These labels use plugin-specific keys, unlike the category and manufacturer link models.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.Products.Fields.Product")]

        public string ProductName { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Stickers.Products.Fields.Published")]

        public bool Published { get; set; }

    }

}

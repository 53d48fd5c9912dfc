/*
 * Represents one link between a sticker and a manufacturer in an admin grid, carrying both ids,
 * the manufacturer's display name and a published flag.
 */
using Nop.Web.Framework;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using Microsoft.AspNetCore.Mvc.Rendering;


using System.ComponentModel.DataAnnotations;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{
    public record StickerManufacturerModel : BaseNopEntityModel

    {

        public int ManufacturerId { get; set; }

        /// <summary>
        /// The label reuses the core catalog manufacturer resource key.
        /// </summary>
        [NopResourceDisplayName("Admin.Catalog.Manufacturers.Fields.Name")]

        public string Manufacturer { get; set; }

        public int StickerId { get; set; }

        [NopResourceDisplayName("Admin.Catalog.Manufacturers.Fields.Published")]

        public bool Published { get; set; }

    }

}

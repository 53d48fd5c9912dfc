/*
 * Describes one gallery file row for the admin grid, with display name, size and picture address;
 * the Name and Size labels come from locale resource keys.
 */
using Nop.Web.Framework;

using Nop.Web.Framework.Mvc.ModelBinding;

using Nop.Web.Framework.Models;

using Microsoft.AspNetCore.Mvc.Rendering;


using Nop.Web.Framework.Localization;

using FluentValidation;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{
    public record PictureGaleryFileModel : BaseNopEntityModel

    {

        [NopResourceDisplayName("Admin.MelveVo.Stickers.PictureGaleryFile.Fields.Name")]

        public string Name { get; set; }

        /// <summary>
        /// Size is text, not a number, so it holds whatever formatted form the caller puts in.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Stickers.PictureGaleryFile.Fields.Size")]

        public string Size { get; set; }

        public string PictureUrl { get; set; }

    }

}

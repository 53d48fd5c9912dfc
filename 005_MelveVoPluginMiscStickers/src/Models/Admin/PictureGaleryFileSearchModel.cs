/*
 * Search filter for gallery files, narrowed to a single sticker by id.
 */
using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record PictureGaleryFileSearchModel : BaseSearchModel

    {

        public int StickerId { get; set; }

    }

}

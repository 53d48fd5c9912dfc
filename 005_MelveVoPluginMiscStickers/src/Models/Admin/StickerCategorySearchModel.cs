/*
 * Search filter for category links, narrowed to one sticker by id.
 */
using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record StickerCategorySearchModel : BaseSearchModel

    {

        public int StickerId { get; set; }

    }

}

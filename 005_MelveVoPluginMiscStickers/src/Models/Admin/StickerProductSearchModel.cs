/*
 * Search filter for product links, narrowed to one sticker by id.
 */
using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record StickerProductSearchModel : BaseSearchModel

    {

        public int StickerId { get; set; }

    }

}

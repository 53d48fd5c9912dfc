/*
 * Search filter for sticker conditions, narrowed to one sticker by id.
 */
using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record StickerConditionSearchModel : BaseSearchModel

    {

        public int StickerId { get; set; }

    }

}

/*
 * Paged list wrapper whose rows are sticker condition entries.
 */
using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record StickerConditionListModel : BasePagedListModel<StickerConditionModel>

    {

    }

}

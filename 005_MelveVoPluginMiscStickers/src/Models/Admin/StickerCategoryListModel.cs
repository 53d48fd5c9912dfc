/*
 * Paged list wrapper whose rows are sticker-to-category link entries.
 */
using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public record StickerCategoryListModel : BasePagedListModel<StickerCategoryModel>

    {

    }

}

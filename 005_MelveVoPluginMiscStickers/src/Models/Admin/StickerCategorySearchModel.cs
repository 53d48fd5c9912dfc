using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public class StickerCategorySearchModel : BaseSearchModel

    {

        public int StickerId { get; set; }

    }

}

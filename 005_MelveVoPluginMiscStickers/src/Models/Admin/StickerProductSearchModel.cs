using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public class StickerProductSearchModel : BaseSearchModel

    {

        public int StickerId { get; set; }

    }

}

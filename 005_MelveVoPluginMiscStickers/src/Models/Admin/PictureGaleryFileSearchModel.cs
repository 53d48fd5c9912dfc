using Nop.Web.Framework.Models;



namespace MelveVo.Plugin.Misc.Stickers.Models.Admin

{

    public class PictureGaleryFileSearchModel : BaseSearchModel

    {

        public int StickerId { get; set; }

    }

}

using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin
{
    /// <summary>
    /// Represents a paged list of picture galery files.
    /// </summary>
    public record PictureGaleryFileListModel : BasePagedListModel<PictureGaleryFileModel>
    {
    }
}

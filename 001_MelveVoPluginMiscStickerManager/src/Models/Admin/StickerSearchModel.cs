using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin;

/// <summary>
/// Represents a sticker search model
/// </summary>
public record StickerSearchModel : BaseSearchModel
{

    #region Properties

    public int StickerId { get; set; }

    #endregion
}

using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.StickerManager.Models.Admin
{
    /// <summary>
    /// Represents a sticker model for adding or positioning stickers on an entity.
    /// </summary>
    public record AddStickerModel : BaseSearchModel
    {
        /// <summary>
        /// Gets or sets the entity group identifier to which the sticker is assigned.
        /// </summary>
        public string EntityGroup { get; set; }
        /// <summary>
        /// Gets or sets the unique identifier of the entity to which the sticker is assigned.
        /// </summary>
        public int EntityId { get; set; }
        /// <summary>
        /// Gets or sets the array of selected sticker IDs.
        /// </summary>
        public int[] SelectedStickerIds { get; set; }
    }
}

using Nop.Core;

namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    /// <summary>
    /// Represents a mapping record of a sticker and a category
    /// </summary>
    public class StickerCategory : BaseEntity
    {
        /// <summary>
        /// Gets or sets the sticker identifier
        /// </summary>
        public int StickerId { get; set; }

        /// <summary>
        /// Gets or sets the category identifier
        /// </summary>
        public int CategoryId { get; set; }
    }
}

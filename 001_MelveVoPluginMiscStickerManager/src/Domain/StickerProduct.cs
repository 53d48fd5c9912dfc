using Nop.Core;

namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    /// <summary>
    /// Represents a mapping record of a sticker and a product
    /// </summary>
    public class StickerProduct : BaseEntity
    {
        /// <summary>
        /// Gets or sets the sticker identifier
        /// </summary>
        public int StickerId { get; set; }

        /// <summary>
        /// Gets or sets the product identifier
        /// </summary>
        public int ProductId { get; set; }
    }
}

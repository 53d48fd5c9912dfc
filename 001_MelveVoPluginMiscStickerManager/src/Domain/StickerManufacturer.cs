using Nop.Core;

namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    /// <summary>
    /// Represents a mapping record of a sticker and a manufacturer
    /// </summary>
    public class StickerManufacturer : BaseEntity
    {
        /// <summary>
        /// Gets or sets the sticker identifier
        /// </summary>
        public int StickerId { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer identifier
        /// </summary>
        public int ManufacturerId { get; set; }
    }
}

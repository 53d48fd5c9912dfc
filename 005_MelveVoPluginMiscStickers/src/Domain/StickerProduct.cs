/*
 * Link row joining a sticker to a product by id, with a navigation back to its sticker that JSON
 * serialization skips.
 */
namespace MelveVo.Plugin.Misc.Stickers.Domain
{
    using Newtonsoft.Json;
    using Nop.Core;

    public class StickerProduct : BaseEntity
    {
        public int ProductId { get; set; }

        public int StickerId { get; set; }

        [JsonIgnore]
        public virtual StickerRecord Sticker { get; set; }
    }
}

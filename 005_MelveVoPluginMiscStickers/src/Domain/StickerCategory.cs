/*
 * Link row joining a sticker to a category by id, with a navigation back to its sticker that JSON
 * serialization skips.
 */
namespace MelveVo.Plugin.Misc.Stickers.Domain
{
    using Newtonsoft.Json;
    using Nop.Core;

    public class StickerCategory : BaseEntity
    {
        public int CategoryId { get; set; }

        public int StickerId { get; set; }

        [JsonIgnore]
        public virtual StickerRecord Sticker { get; set; }
    }
}

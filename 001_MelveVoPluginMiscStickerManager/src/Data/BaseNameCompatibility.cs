using MelveVo.Plugin.Misc.StickerManager.Domain;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.StickerManager.Data
{
    /// <summary>
    /// Represents backward compatible names of entities and their properties
    /// </summary>
    /// <remarks>
    /// Key - entity type name
    /// Value - table name
    ///
    /// Key - entity type name and property name separated by a point
    /// Value - column name
    /// </remarks>
    public class BaseNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Gets entity table name compatibility mappings
        /// </summary>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            { typeof(StickerRecord), "FXNStickers" },
            { typeof(StickerProduct), "FXNStickerProduct" },
            { typeof(StickerCategory), "FXNStickerCategory" },
            { typeof(StickerManufacturer), "FXNStickerManufacturer" },
            { typeof(StickerCondition), "FXNStickerCondition" },
        };

        /// <summary>
        /// Gets entity column name compatibility mappings
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>
        {
        };
    }
}

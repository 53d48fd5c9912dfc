namespace MelveVo.Plugin.Misc.Stickers.Data
{
    /// <summary>
    /// Table names of the sticker mappings
    /// </summary>
    public static class Constans
    {
        public const string DbCategoryTableName = "StickerCategory";
        public const string DbConditionTableName = "StickerCondition";
        public const string DbManufacturerTableName = "StickerManufacturer";
        public const string SchemaName = null;
    }
}

namespace MelveVo.Plugin.Misc.StickerManager.Services.Caching
{
    /// <summary>
    /// The prefixes of the cache keys that an edit of each sticker table clears
    /// </summary>
    public static class StickerModelCacheDefaults
    {
        public const string StickerRecordPrefix = "Nop.Stickermanager.stickerrecord.";
        public const string StickerProductPrefix = "Nop.Stickermanager.stickerproduct.";
        public const string StickerCategoryPrefix = "Nop.Stickermanager.stickercategory.";
        public const string StickerManufacturerPrefix = "Nop.Stickermanager.stickermanufacturer.";
        public const string StickerConditionPrefix = "Nop.Stickermanager.stickercondition.";
    }
}

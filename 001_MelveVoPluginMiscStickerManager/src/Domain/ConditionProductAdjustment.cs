/*
 * Product properties a condition can test, numbered 0 (None) to 13; the explicit values keep each
 * member's number fixed as members are added.
 */
namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    public enum ConditionProductAdjustment
    {
        None = 0,
        Category = 1,
        Manufacturer = 2,
        Price = 3,
        Quantity = 4,
        PreOrder = 5,
        FreeShipping = 6,
        HasSpecialPrice = 7,
        ProductAgeDays = 8,
        HasOldPrice = 9,
        HasDiscount = 10,
        AvailableEndDays = 11,
        IsNew = 12,
        IsAvailable = 13
    }
}

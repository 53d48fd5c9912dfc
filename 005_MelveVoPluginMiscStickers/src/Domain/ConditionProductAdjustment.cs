/*
 * Product-condition kinds and condition groups for stickers, stored as fixed integers, so a saved
 * value keeps its meaning only while these numbers stay unchanged.
 */
namespace MelveVo.Plugin.Misc.Stickers.Domain
{
    public enum ConditionProductAdjustment
    {
        /// <summary>
        /// Zero is the default of an unset field of this enum.
        /// </summary>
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
        IsAvailable = 13,
        Vendor = 14,
        Creator = 15,
        IsAssociatedProduct = 16,
        IsMerchantApproved = 17,
        Attribute = 18,
        ApprovedRatingSum = 19,
        ApprovedRatingCount = 20
    }

    public enum ConditionGroup
    {
        /// <summary>
        /// The only group defined here.
        /// </summary>
        ProductConditionsCGroup = 1
    }
}

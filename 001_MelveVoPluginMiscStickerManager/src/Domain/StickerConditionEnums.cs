namespace MelveVo.Plugin.Misc.StickerManager.Domain
{
    //the names the processing pieces .3 and .4 give the stored condition values (ConditionTypeAdjustment, ConditionProductAdjustment, ConditionOperatorAdjustment)
    public enum StickerConditionType
    {
        Product = 1,
        ProductSpecificationAttribute = 2,
        SpecificationAttribute = 2
    }

    public enum StickerConditionPropertyType
    {
        ProductCategory = 1,
        ProductManufacturer = 2,
        ProductPrice = 3,
        ProductStock = 4,
        ProductAvailableForPreOrder = 5,
        FreeShippingOnly = 6,
        ProductDiscounted = 7,
        ProductCreatedOn = 8,
        ProductOnSale = 9,
        ProductDiscount = 10,
        ProductAvailableDays = 11,
        ProductIsNew = 12,
        ProductAvailability = 13
    }

    public enum StickerConditionPropertyPorudct
    {
        Categories = 1,
        Manufacturers = 2,
        Price = 3,
        StockQuantity = 4,
        DisplayBuyWithOption = 5,
        FreeShipping = 6,
        OnSale = 7,
        AgePeriod = 8,
        HasOldPrice = 9,
        Discount = 10,
        AvailabilityDuration = 11,
        MarkAsNew = 12,
        AvailabilityDates = 13
    }

    public enum StickerConditionOperatorType
    {
        IsEqualTo = 0,
        IsNotEqualTo = 1,
        IsLessThan = 2,
        IsGreaterThan = 3,
        IsLessThanOrEqualTo = 4,
        IsGreaterThanOrEqualTo = 5
    }

    //named after the test that removes a sticker: GreaterThanIncl (2) removes it when the value is at least the condition's
    public enum StickerConditionOperator
    {
        Is = 0,
        IsNot = 1,
        GreaterThanIncl = 2,
        SmallerThanIncl = 3,
        GreaterThan = 4,
        SmallerThan = 5
    }
}

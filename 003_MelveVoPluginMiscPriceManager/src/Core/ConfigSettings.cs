/*
 * Numeric codes for product identifier fields and price fields; PriceKey has no value 3, jumping
 * from OldPrice = 2 to TiersPrice = 4.
 */
namespace MelveVo.Plugin.Misc.PriceManager.Core
{
    public enum ProductKey
    {
        Id = 0,
        Sku = 1,
        Gtin = 2,
        ManufacturerPartNumber = 3,
    }
    public enum PriceKey
    {
        Price = 0,
        ProductCost = 1,
        OldPrice = 2,
        TiersPrice = 4,
        AttributeCombination = 5,
        ProductAttribute = 6,
    };
}

/*
 * Product conditions by category, manufacturer or vendor, numbered 0 to 2.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum ProductOperators
{
    Category,
    Manufacturer,
    Vendor
}

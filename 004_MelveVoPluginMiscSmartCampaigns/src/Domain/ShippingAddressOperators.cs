/*
 * Shipping address fields a condition can test, numbered 0 to 6.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum ShippingAddressOperators
{
    ZipCode,
    CountryIsoCode,
    CountryName,
    City,
    ProvinceName,
    ProvinceAbbreviation,
    Email
}

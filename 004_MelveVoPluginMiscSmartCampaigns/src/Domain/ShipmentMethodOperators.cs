/*
 * Shipping method conditions: by provider (0) or by shipping name (1).
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum ShipmentMethodOperators
{
    ShippingProvider = 0,
    ShippingName = 1
}

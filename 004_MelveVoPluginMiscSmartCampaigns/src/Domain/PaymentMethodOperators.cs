/*
 * Payment method conditions; only the payment provider, 0, exists.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum PaymentMethodOperators
{
    PaymentProvider = 0
}

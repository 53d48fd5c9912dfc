/*
 * Requirement kinds: 0 and 1 are the default and added groups, and 10 to 18 are specific condition
 * areas.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum RequirementCategory
{
    DefaultRequirementGroup = 0,
    AddGroup = 1,
    BillingAddress = 10,
    ShippingAddress = 11,
    CheckoutAttributes = 12,
    Order = 13,
    SpecificationAttributes = 14,
    ShippingMethods = 15,
    CustomerAttributes = 16,
    Product = 17,
    PaymentMethods = 18,
}

/*
 * The order figure a condition compares, numbered 0 to 5.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum OrderTotalOperators
{
    OrderTotal = 0,
    OrderSubTotal = 1,
    AllOrderTotal = 2,
    NumberOfOrders = 3,
    PointsBalance = 4,
    CustomValues = 5,
}

/*
 * Campaign kinds numbered in spaced bands: 5 and 6 product buyers or non-buyers, 10 to 30 cart,
 * wishlist or viewed products, 40 to 42 broad lists, 50 to 55 order events, and 60 to 83 reminders
 * and customer events.
 */
namespace MelveVo.Plugin.Misc.SmartCampaigns.Domain;

public enum SmartCampaignType
{
    ByBuyersOfTheProduct = 5,
    ByNotBuyersOfTheProduct = 6,
    ByCustomerHasTheProductInTheCart = 10,
    ByCustomerHasTheProductInTheWishlist = 20,
    ByCustomerRecentlyViewedProducts = 30,
    ByAllCustomers = 40,
    ByAllNewsSubscribers = 41,
    ByManualEmailList = 42,
    AfterOrderPaid = 50,
    AfterOrderPlaced = 51,
    NotPaidOrder = 52,
    AfterShipmentDelivered = 53,
    AfterOrderCompletion = 54,
    AfterOrderDelivered = 55,
    AbandonedCarts = 60,
    WishlistReminder = 70,
    BirthdayCongratulation = 80,
    AfterCustomerRegistration = 81,
    ExpiringRewardPoints = 82,
    AdminAfterOrderPaid = 83,
}

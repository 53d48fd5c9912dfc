// Host stand-in: order, cart, shipping, address, message, GDPR, ACL and schedule-task entities and the order events, written from the parts' callers.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Shipping;

namespace Nop.Core.Domain.Orders
{
    public enum OrderStatus
    {
        Pending = 10,
        Processing = 20,
        Complete = 30,
        Cancelled = 40
    }

    public class CheckoutAttribute : BaseEntity
    {
        public string Name { get; set; }
        public int AttributeControlTypeId { get; set; }
        /// <summary>
        /// Here any control type id other than 1, 2, 3, 40 and 50 gives false, including 0 and ids
        /// not listed. nopCommerce's own check returns false only for its text box, multiline text
        /// box, date picker and file upload types, and true for every other type.
        /// </summary>
        public bool ShouldHaveValues => AttributeControlTypeId is 1 or 2 or 3 or 40 or 50;
    }

    public class CheckoutAttributeValue : BaseEntity
    {
        public int AttributeId { get; set; }
        public string Name { get; set; }
    }

    public class RewardPointsSettings : Nop.Core.Configuration.ISettings
    {
        public bool Enabled { get; set; }
        public bool PointsAccumulatedForAllStores { get; set; } = true;
        public int MinimumRewardPointsToUse { get; set; }
        public decimal ExchangeRate { get; set; } = 1;
    }

    public class OrderPaidEvent
    {
        public OrderPaidEvent(Order order) => Order = order;
        public Order Order { get; }
    }

    public class OrderPlacedEvent
    {
        public OrderPlacedEvent(Order order) => Order = order;
        public Order Order { get; }
    }

    public class OrderStatusChangedEvent
    {
        public OrderStatusChangedEvent(Order order, OrderStatus previousOrderStatus)
        {
            Order = order;
            PreviousOrderStatus = previousOrderStatus;
        }

        public Order Order { get; }
        public OrderStatus PreviousOrderStatus { get; }
    }
}

namespace Nop.Core.Domain.Shipping
{
    public enum ShippingStatus
    {
        ShippingNotRequired = 10,
        NotYetShipped = 20,
        PartiallyShipped = 25,
        Shipped = 30,
        Delivered = 40
    }

    public class Shipment : BaseEntity
    {
        public int OrderId { get; set; }
        public DateTime? DeliveryDateUtc { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ShipmentDeliveredEvent
    {
        public ShipmentDeliveredEvent(Shipment shipment) => Shipment = shipment;
        public Shipment Shipment { get; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class CustomerRegisteredEvent
    {
        public CustomerRegisteredEvent(Customer customer) => Customer = customer;
        public Customer Customer { get; }
    }

    public class CustomerAttribute : BaseEntity
    {
        public string Name { get; set; }
        public int AttributeControlTypeId { get; set; }
        /// <summary>
        /// This uses the same id list as checkout attributes, so it differs from nopCommerce in the
        /// same way: an id not in the list gives false.
        /// </summary>
        public bool ShouldHaveValues => AttributeControlTypeId is 1 or 2 or 3 or 40 or 50;
    }

    public class CustomerAttributeValue : BaseEntity
    {
        public int AttributeId { get; set; }
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string ZipPostalCode { get; set; }
        public string PhoneNumber { get; set; }
        public string CustomAttributes { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class AdminAreaSettings : Nop.Core.Configuration.ISettings
    {
        public bool UseRichEditorInMessageTemplates { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public class NewsLetterSubscription : BaseEntity
    {
        public Guid NewsLetterSubscriptionGuid { get; set; }
        public string Email { get; set; }
        public bool Active { get; set; }
        public int StoreId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Gdpr
{
    public class GdprSettings : Nop.Core.Configuration.ISettings
    {
        public bool GdprEnabled { get; set; }
    }

    public class GdprConsent : BaseEntity, Localization.ILocalizedEntity
    {
        public string Message { get; set; }
        public bool IsRequired { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>A customer's answer to a consent, as the host's GDPR log keeps it.</summary>
    public class GdprLog : BaseEntity
    {
        public int CustomerId { get; set; }
        public int ConsentId { get; set; }
        public int RequestTypeId { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }
}

namespace Nop.Core.Domain.ScheduleTasks
{
    public class ScheduleTask : BaseEntity
    {
        public string Name { get; set; }
        public int Seconds { get; set; }
        public string Type { get; set; }
        public bool Enabled { get; set; }
        public bool StopOnError { get; set; }
        public DateTime? LastStartUtc { get; set; }
        public DateTime? LastEndUtc { get; set; }
        public DateTime? LastSuccessUtc { get; set; }
    }
}

namespace Nop.Core.Domain.Tax
{
    public class TaxSettings : Nop.Core.Configuration.ISettings
    {
        public bool PricesIncludeTax { get; set; }
        public bool ForceTaxExclusionFromOrderSubtotal { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    public enum AttributeValueType
    {
        Simple = 0,
        AssociatedToProduct = 10
    }

    public class ProductReview : BaseEntity
    {
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public int StoreId { get; set; }
        public bool IsApproved { get; set; }
        public int Rating { get; set; }
    }

}

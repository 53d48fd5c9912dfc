// Host stand-in: catalog, order and discount entities, written from the parts' callers.
namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public decimal Price { get; set; }
        public bool CallForPrice { get; set; }
        public string Sku { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public int ProductTypeId { get; set; } = 5;
        public int VendorId { get; set; }
        public int BackorderModeId { get; set; }
        public ProductType ProductType
        {
            get => (ProductType)ProductTypeId;
            set => ProductTypeId = (int)value;
        }
        public bool ShowOnHomepage { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class Category : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string MetaTitle { get; set; }
        public string MetaDescription { get; set; }
        public int PictureId { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class Manufacturer : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string MetaTitle { get; set; }
        public string MetaDescription { get; set; }
        public int PictureId { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductCategory : BaseEntity
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductManufacturer : BaseEntity
    {
        public int ProductId { get; set; }
        public int ManufacturerId { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductPicture : BaseEntity
    {
        public int ProductId { get; set; }
        public int PictureId { get; set; }
        public int DisplayOrder { get; set; }
    }
}

namespace Nop.Core.Domain.Payments
{
    public enum PaymentStatus
    {
        Pending,
        Paid
    }
}

namespace Nop.Core.Domain.Tax
{
    public enum TaxDisplayType
    {
        IncludingTax,
        ExcludingTax
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public Guid OrderGuid { get; set; }
        public string CustomOrderNumber { get; set; }
        public int StoreId { get; set; }
        public int CustomerId { get; set; }
        public int PaymentStatusId { get; set; }
        public int OrderStatusId { get; set; } = 10;
        public int ShippingStatusId { get; set; } = 20;
        public int BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public int CustomerLanguageId { get; set; }
        public decimal OrderSubtotalInclTax { get; set; }
        public decimal OrderSubtotalExclTax { get; set; }
        public string CustomValuesXml { get; set; }
        public string CheckoutAttributesXml { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string ShippingMethod { get; set; }
        public string ShippingRateComputationMethodSystemName { get; set; }
        public int CustomerTaxDisplayTypeId { get; set; }
        public string CustomerCurrencyCode { get; set; }
        public decimal CurrencyRate { get; set; }
        public decimal OrderTotal { get; set; }
        public bool Deleted { get; set; }
        public DateTime CreatedOnUtc { get; set; }

        public Nop.Core.Domain.Payments.PaymentStatus PaymentStatus
        {
            get => (Nop.Core.Domain.Payments.PaymentStatus)PaymentStatusId;
            set => PaymentStatusId = (int)value;
        }

        public OrderStatus OrderStatus
        {
            get => (OrderStatus)OrderStatusId;
            set => OrderStatusId = (int)value;
        }
        public Nop.Core.Domain.Shipping.ShippingStatus ShippingStatus
        {
            get => (Nop.Core.Domain.Shipping.ShippingStatus)ShippingStatusId;
            set => ShippingStatusId = (int)value;
        }
        public Nop.Core.Domain.Tax.TaxDisplayType CustomerTaxDisplayType
        {
            get => (Nop.Core.Domain.Tax.TaxDisplayType)CustomerTaxDisplayTypeId;
            set => CustomerTaxDisplayTypeId = (int)value;
        }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public string AttributesXml { get; set; }
        public string AttributeDescription { get; set; }
        public decimal UnitPriceInclTax { get; set; }
        public decimal UnitPriceExclTax { get; set; }
        public decimal PriceInclTax { get; set; }
        public decimal PriceExclTax { get; set; }
    }
}

namespace Nop.Core.Domain.Discounts
{
    public enum DiscountType
    {
        AssignedToSkus,
        AssignedToOrderSubTotal
    }

    public enum DiscountLimitationType
    {
        Unlimited,
        NTimesOnly
    }

    public class Discount : BaseEntity
    {
        public string Name { get; set; }
        public int DiscountTypeId { get; set; }
        public bool UsePercentage { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
        public DateTime? StartDateUtc { get; set; }
        public DateTime? EndDateUtc { get; set; }
        public bool RequiresCouponCode { get; set; }
        public string CouponCode { get; set; }
        public int DiscountLimitationId { get; set; }
        public int LimitationTimes { get; set; }

        public DiscountType DiscountType
        {
            get => (DiscountType)DiscountTypeId;
            set => DiscountTypeId = (int)value;
        }

        public DiscountLimitationType DiscountLimitation
        {
            get => (DiscountLimitationType)DiscountLimitationId;
            set => DiscountLimitationId = (int)value;
        }
    }
}

// Host stand-in: catalog, order and discount entities, written from the parts' callers.
namespace Nop.Core.Domain.Catalog
{
    /// <summary>
    /// AppliedDiscounts is always empty here, even where DiscountProductMapping rows name the
    /// product. nopCommerce's Product lists the discounts mapped to it.
    /// </summary>
    public class Product : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity, Nop.Core.Domain.Stores.IStoreMappingSupported, Nop.Core.Domain.Security.IAclSupported
    {
        /// <summary>
        /// VisibleIndividually starts true here, while nopCommerce's Product leaves it false until
        /// it is set.
        /// </summary>
        public bool VisibleIndividually { get; set; } = true;
        public DateTime? AvailableStartDateTimeUtc { get; set; }
        public DateTime? AvailableEndDateTimeUtc { get; set; }
        public bool MarkAsNew { get; set; }
        public DateTime? MarkAsNewStartDateTimeUtc { get; set; }
        public DateTime? MarkAsNewEndDateTimeUtc { get; set; }
        public bool SubjectToAcl { get; set; }
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public decimal Price { get; set; }
        public bool CallForPrice { get; set; }
        public bool IsFreeShipping { get; set; }
        public bool AvailableForPreOrder { get; set; }
        public bool IsRental { get; set; }
        public bool ShowOnHomepage { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public int DisplayOrder { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public decimal OldPrice { get; set; }
        public decimal ProductCost { get; set; }
        public bool HasTierPrices { get; set; }
        /// <summary>
        /// A new Product is a simple product here. In nopCommerce ProductTypeId starts at zero,
        /// which names no ProductType member.
        /// </summary>
        public int ProductTypeId { get; set; } = (int)ProductType.SimpleProduct;
        public int VendorId { get; set; }
        public bool LimitedToStores { get; set; }
        public int ManageInventoryMethodId { get; set; }
        public int BackorderModeId { get; set; }
        public int StockQuantity { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
        public bool HasDiscountsApplied { get; set; }

        public ProductType ProductType
        {
            get => (ProductType)ProductTypeId;
            set => ProductTypeId = (int)value;
        }

        public ManageInventoryMethod ManageInventoryMethod
        {
            get => (ManageInventoryMethod)ManageInventoryMethodId;
            set => ManageInventoryMethodId = (int)value;
        }

        public BackorderMode BackorderMode
        {
            get => (BackorderMode)BackorderModeId;
            set => BackorderModeId = (int)value;
        }

        /// <summary>The product's tier prices, read from their table on each access.</summary>
        public virtual ICollection<TierPrice> TierPrices => Related.Of<TierPrice>(t => t.ProductId == Id);

        /// <summary>The product's attribute combinations, read from their table on each access.</summary>
        public virtual ICollection<ProductAttributeCombination> ProductAttributeCombinations => Related.Of<ProductAttributeCombination>(c => c.ProductId == Id);

        /// <summary>The discounts applied to the product: the stand-in applies none to products.</summary>
        public virtual ICollection<Nop.Core.Domain.Discounts.Discount> AppliedDiscounts => new List<Nop.Core.Domain.Discounts.Discount>();

        /// <summary>The product's specification attributes, read from their table on each access.</summary>
        public virtual ICollection<ProductSpecificationAttribute> ProductSpecificationAttributes =>
            Related.Of<ProductSpecificationAttribute>(a => a.ProductId == Id);
    }

    public enum ProductType
    {
        SimpleProduct = 5,
        GroupedProduct = 10
    }

    public enum ManageInventoryMethod
    {
        DontManageStock = 0,
        ManageStock = 1,
        ManageStockByAttributes = 2
    }

    public enum ProductSortingEnum
    {
        Position = 0,
        NameAsc = 5,
        NameDesc = 6,
        PriceAsc = 10,
        PriceDesc = 11,
        CreatedOn = 15
    }

    public enum BackorderMode
    {
        NoBackorders = 0,
        AllowQtyBelow0 = 1,
        AllowQtyBelow0AndNotifyCustomer = 2
    }

    public class TierPrice : BaseEntity
    {
        public int ProductId { get; set; }
        public int StoreId { get; set; }
        public int? CustomerRoleId { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public DateTime? StartDateTimeUtc { get; set; }
        public DateTime? EndDateTimeUtc { get; set; }
    }

    public class ProductAttributeMapping : BaseEntity
    {
        public int ProductId { get; set; }
        public int ProductAttributeId { get; set; }
        public string TextPrompt { get; set; }
        public bool IsRequired { get; set; }
        public int AttributeControlTypeId { get; set; }
        public AttributeControlType AttributeControlType { get => (AttributeControlType)AttributeControlTypeId; set => AttributeControlTypeId = (int)value; }
        public int DisplayOrder { get; set; }
        public string ValidationFileAllowedExtensions { get; set; }
        public string DefaultValue { get; set; }
        public string ConditionAttributeXml { get; set; }

        /// <summary>The mapping's values, read from their table on each access.</summary>
        public virtual ICollection<ProductAttributeValue> ProductAttributeValues =>
            Related.Of<ProductAttributeValue>(v => v.ProductAttributeMappingId == Id);
    }

    public class ProductAttributeValue : BaseEntity
    {
        public int ProductAttributeMappingId { get; set; }
        public string Name { get; set; }
        public decimal PriceAdjustment { get; set; }
        public string ColorSquaresRgb { get; set; }
        public int ImageSquaresPictureId { get; set; }
        public bool IsPreSelected { get; set; }
        public int DisplayOrder { get; set; }
        public int AssociatedProductId { get; set; }
        public int AttributeValueTypeId { get; set; }
        public AttributeValueType AttributeValueType
        {
            get => (AttributeValueType)AttributeValueTypeId;
            set => AttributeValueTypeId = (int)value;
        }
    }

    public class ProductAttributeCombination : BaseEntity
    {
        public int ProductId { get; set; }
        public string Sku { get; set; }
        public string Gtin { get; set; }
        public string ManufacturerPartNumber { get; set; }
        public decimal? OverriddenPrice { get; set; }
        public int StockQuantity { get; set; }
    }

    public class StockQuantityHistory : BaseEntity
    {
        public int ProductId { get; set; }
        public int QuantityAdjustment { get; set; }
        public int StockQuantity { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class SpecificationAttribute : BaseEntity
    {
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class SpecificationAttributeOption : BaseEntity
    {
        public int SpecificationAttributeId { get; set; }
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
    }

    public class ProductSpecificationAttribute : BaseEntity
    {
        public int ProductId { get; set; }
        public int SpecificationAttributeOptionId { get; set; }

        /// <summary>The option, read from its table.</summary>
        public virtual SpecificationAttributeOption SpecificationAttributeOption =>
            Related.Of<SpecificationAttributeOption>(o => o.Id == SpecificationAttributeOptionId).FirstOrDefault();
    }

    /// <summary>Reads an entity's related rows (the navigation properties) from the shop's tables.</summary>
    internal static class Related
    {
        public static List<T> Of<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : BaseEntity =>
            Nop.Core.Infrastructure.EngineContext.Current.Resolve<Nop.Data.IRepository<T>>().Table.Where(predicate).ToList();
    }

    public class Category : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string MetaTitle { get; set; }
        public string MetaDescription { get; set; }
        public int PictureId { get; set; }
        public int ParentCategoryId { get; set; }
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
    /// <summary>
    /// The members are numbered 0 and 1 here. nopCommerce numbers them Pending = 10 and Paid = 30
    /// and has more members, so a stored nopCommerce PaymentStatusId does not map onto this enum.
    /// </summary>
    public enum PaymentStatus
    {
        Pending,
        Paid
    }
}

namespace Nop.Core.Domain.Tax
{
    /// <summary>
    /// The members are 0 and 1 here, while nopCommerce has IncludingTax = 0 and ExcludingTax = 10.
    /// </summary>
    public enum TaxDisplayType
    {
        IncludingTax,
        ExcludingTax
    }
}

namespace Nop.Core.Domain.Orders
{
    /// <summary>
    /// OrderStatusId starts at 10 and ShippingStatusId at 20 here. nopCommerce's Order has no
    /// initializers, so both start at zero.
    /// </summary>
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
    /// <summary>
    /// The members are 0 and 1 here. nopCommerce numbers AssignedToSkus 2 and
    /// AssignedToOrderSubTotal 20 and has further discount types, so stored DiscountTypeId values
    /// differ.
    /// </summary>
    public enum DiscountType
    {
        AssignedToSkus,
        AssignedToOrderSubTotal
    }

    /// <summary>
    /// The members are 0 and 1 here. nopCommerce has Unlimited = 0 and NTimesOnly = 15, plus a
    /// per-customer limit.
    /// </summary>
    public enum DiscountLimitationType
    {
        Unlimited,
        NTimesOnly
    }

    /// <summary>A discount assigned to a product (EntityId).</summary>
    public class DiscountProductMapping : BaseEntity
    {
        public int DiscountId { get; set; }
        public int EntityId { get; set; }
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

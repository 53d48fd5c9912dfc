// Host stand-in: product attributes, specification attributes, tier prices, ACL, e-mail accounts, downloads,
// countries and the cart, written from the parts' callers.
namespace Nop.Core.Domain.Catalog
{
    public enum AttributeControlType
    {
        DropdownList = 1,
        RadioList = 2,
        Checkboxes = 3,
        TextBox = 4,
        MultilineTextbox = 10,
        Datepicker = 20,
        FileUpload = 30,
        ColorSquares = 40,
        ImageSquares = 45,
        ReadonlyCheckboxes = 50
    }

    public class ProductAttribute : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class ProductAttributeValuePicture : BaseEntity
    {
        public int ProductAttributeValueId { get; set; }
        public int PictureId { get; set; }
    }

    public class CatalogSettings : Nop.Core.Configuration.ISettings
    {
        public bool IgnoreAcl { get; set; }
        public bool IgnoreStoreLimitations { get; set; }
        public bool UseAjaxCatalogProductsLoading { get; set; }
    }

    public static class ProductAttributeExtensions
    {
        /// <summary>Whether the attribute's control offers values to choose from</summary>
        public static bool ShouldHaveValues(this ProductAttributeMapping productAttributeMapping) =>
            productAttributeMapping != null && productAttributeMapping.AttributeControlType is not (AttributeControlType.TextBox or
                AttributeControlType.MultilineTextbox or AttributeControlType.Datepicker or AttributeControlType.FileUpload);
    }
}

namespace Nop.Core.Domain.Security
{
    public interface IAclSupported
    {
        bool SubjectToAcl { get; set; }
    }

    public class AclRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public int CustomerRoleId { get; set; }
    }

    public class CaptchaSettings : Nop.Core.Configuration.ISettings
    {
        public bool Enabled { get; set; }
        public bool ShowOnBlogCommentPage { get; set; }
    }
}

namespace Nop.Core.Domain.Media
{
    /// <summary>
    /// The sizes start at fixed values here. nopCommerce's MediaSettings has no initializers, so
    /// its sizes stay zero until stored settings are loaded.
    /// </summary>
    public class MediaSettings : Nop.Core.Configuration.ISettings
    {
        public int ProductThumbPictureSize { get; set; } = 415;
        public int ProductDetailsPictureSize { get; set; } = 550;
        public int AssociatedProductPictureSize { get; set; } = 220;
        public int ImageSquarePictureSize { get; set; } = 32;
        public int AvatarPictureSize { get; set; } = 120;
    }

    public class Download : BaseEntity
    {
        public Guid DownloadGuid { get; set; }
        public bool UseDownloadUrl { get; set; }
        public string DownloadUrl { get; set; }
        public byte[] DownloadBinary { get; set; }
        public string ContentType { get; set; }
        public string Filename { get; set; }
        public string Extension { get; set; }
        public bool IsNew { get; set; }
    }
}

namespace Nop.Core.Domain.Messages
{
    public enum QueuedEmailPriority
    {
        Low = 0,
        High = 5
    }

    public class EmailAccount : BaseEntity
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class EmailAccountSettings : Nop.Core.Configuration.ISettings
    {
        public int DefaultEmailAccountId { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public string Name { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
        public string TwoLetterIsoCode { get; set; }
    }

    public class StateProvince : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
    {
        public int CountryId { get; set; }
        public string Name { get; set; }
        public bool Published { get; set; }
        public int DisplayOrder { get; set; }
        public string Abbreviation { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public enum ShoppingCartType
    {
        ShoppingCart = 1,
        Wishlist = 2
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int StoreId { get; set; }
        public int ShoppingCartTypeId { get; set; }
        public int CustomerId { get; set; }
        public int ProductId { get; set; }
        public int Quantity { get; set; }
        public string AttributesXml { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public DateTime UpdatedOnUtc { get; set; }
        public ShoppingCartType ShoppingCartType
        {
            get => (ShoppingCartType)ShoppingCartTypeId;
            set => ShoppingCartTypeId = (int)value;
        }
    }
}
